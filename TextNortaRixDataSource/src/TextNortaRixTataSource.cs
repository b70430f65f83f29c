/*
 * Loads a text file as a single DataTable, with options read from the inherited cfg lookup.
 * GetSettingElements describes the option controls, and their keys match the boolean properties
 * below. GetTable reads the file with the encoding chosen by getEncoding, splits each line with
 * the separators from getSplit, and sizes the columns to the widest line. When the base class
 * reports a file change, OnFileChanged raises name, column and content updates so that consumers
 * can re-query the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace NortaRix {
	[NortaRixDataSourceAttribute("Text", true, 2)]
	public class TextNortaRixTataSource : NortaRixDataSourceFileChange {
		public TextNortaRixTataSource(int loopTimeMS) : base(loopTimeMS) {
		}
		/// <summary>
		/// Each boolean option is true only when cfg exists, holds the key, and its value's text
		/// parses as true. A value that bool.Parse rejects throws a FormatException from the
		/// getter.
		/// </summary>
		public bool RowToCol {
			get {
				return this.cfg != null && this.cfg.ContainsKey("RowToCol") && bool.Parse(this.cfg["RowToCol"].ToString());
			}
		}
		public bool NoSplit {
			get {
				return this.cfg != null && this.cfg.ContainsKey("NoSplit") && bool.Parse(this.cfg["NoSplit"].ToString());
			}
		}
		public bool Dot {
			get {
				return this.cfg != null && this.cfg.ContainsKey("Dot") && bool.Parse(this.cfg["Dot"].ToString());
			}
		}
		public bool Space {
			get {
				return this.cfg != null && this.cfg.ContainsKey("Space") && bool.Parse(this.cfg["Space"].ToString());
			}
		}
		public bool Tab {
			get {
				return this.cfg != null && this.cfg.ContainsKey("Tab") && bool.Parse(this.cfg["Tab"].ToString());
			}
		}
		public bool Other {
			get {
				return this.cfg != null && this.cfg.ContainsKey("Other") && bool.Parse(this.cfg["Other"].ToString());
			}
		}
		/// <summary>
		/// Defaults to a single space when the key is absent. The whole string is used as one
		/// separator, so "::" splits only on the two-character sequence.
		/// </summary>
		public string OtherSplit {
			get {
				if (this.cfg != null && this.cfg.ContainsKey("OtherSplit")) {
					return this.cfg["OtherSplit"].ToString();
				}
				return " ";
			}
		}
		public bool NoLine {
			get {
				return this.cfg != null && this.cfg.ContainsKey("NoLine") && bool.Parse(this.cfg["NoLine"].ToString());
			}
		}
		public bool Section {
			get {
				return this.cfg != null && this.cfg.ContainsKey("Section") && bool.Parse(this.cfg["Section"].ToString());
			}
		}
		public bool AutoEncoding {
			get {
				return this.cfg != null && this.cfg.ContainsKey("AutoEncoding") && bool.Parse(this.cfg["AutoEncoding"].ToString());
			}
		}
		public bool ANSI {
			get {
				return this.cfg != null && this.cfg.ContainsKey("ANSI") && bool.Parse(this.cfg["ANSI"].ToString());
			}
		}
		public bool UTF16LE {
			get {
				return this.cfg != null && this.cfg.ContainsKey("UTF16LE") && bool.Parse(this.cfg["UTF16LE"].ToString());
			}
		}
		public bool UTF16BE {
			get {
				return this.cfg != null && this.cfg.ContainsKey("UTF16BE") && bool.Parse(this.cfg["UTF16BE"].ToString());
			}
		}
		public bool UTF8 {
			get {
				return this.cfg != null && this.cfg.ContainsKey("UTF8") && bool.Parse(this.cfg["UTF8"].ToString());
			}
		}

		/// <summary>
		/// The control keys must match the cfg keys read by the properties above, or a selection
		/// will not reach them. NoSplit and AutoEncoding start checked, and the OtherSplit text box
		/// may not be left empty.
		/// </summary>
		public override List<NortaRixDataSourceSettingElement> GetSettingElements() {
			return new List<NortaRixDataSourceSettingElement> {
					new NortaRixDataSourceSettingElement("自动分列位置") {
						controlList = new List<NortaRixDataSourceSettingControl> {
						new NortaRixDataSourceSettingControl("NoSplit", "不分列", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton){
							IsChecked = true
						},
						new NortaRixDataSourceSettingControl("Dot", "逗号", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("Space", "空格", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("Tab", "制表符", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("Other", "其他符号", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("OtherSplit", ":", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.TextBox) {
							AllowEmpty = false,
							Width = 40,
							Height = 25,
							TipIfEmpty = "您必须键入一个字符来自定义分列位置"
						}
					}},
					new NortaRixDataSourceSettingElement("编码") {
						controlList = new List<NortaRixDataSourceSettingControl> {
						new NortaRixDataSourceSettingControl("AutoEncoding", "自动", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton){
							IsChecked = true
						},
						new NortaRixDataSourceSettingControl("ANSI", "ANSI", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("UTF16LE", "UTF-16 LE", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("UTF16BE", "UTF-16 BE", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
						new NortaRixDataSourceSettingControl("UTF8", "UTF8", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.RadioButton),
					}},
					new NortaRixDataSourceSettingElement("") {
						controlList = new List<NortaRixDataSourceSettingControl> {
						new NortaRixDataSourceSettingControl("RowToCol", "将行转换为列", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.CheckBox),
					}}
				};
		}

		/// <summary>
		/// Only one table is exposed, and GetTable ignores the name it is given.
		/// </summary>
		public override List<string> GetTableNameList() {
			return new List<string> { "默认" };
		}

		/// <summary>
		/// When several flags are set, the first match wins, in the order shown. With Dot, "a,b，c"
		/// splits on both the ASCII and the full-width comma into three pieces. With no flag set,
		/// the separator is a single space.
		/// </summary>
		private string[] getSplit() {
			if (this.Dot) {
				return new string[] { ",", "，" };
			} else if (this.Space) {
				return new string[] { " " };
			} else if (this.Section) {
				return new string[] { "^p" };
			} else if (this.Tab) {
				return new string[] { "\t" };
			} else if (this.Other) {
				if (string.IsNullOrEmpty(this.OtherSplit)) {
					return new string[] { " " };
				} else {
					return new string[] { this.OtherSplit };
				}
			} else {
				return new string[] { " " };
			}
		}

		/// <summary>
		/// AutoEncoding is checked first, and the BOM sniff is also the fallback when no encoding
		/// flag is set. The numeric values are the standard .NET code page identifiers; 1200, 1201
		/// and 65001 are UTF-16 LE, UTF-16 BE and UTF-8.
		/// </summary>
		private Encoding getEncoding(string filePath) {
			if (this.AutoEncoding) {
				return this.getAutoEncoding(filePath);
			} else if (this.ANSI) {
				return Encoding.GetEncoding(936);
			} else if (this.UTF16LE) {
				return Encoding.GetEncoding(1200);
			} else if (this.UTF16BE) {
				return Encoding.GetEncoding(1201);
			} else if (this.UTF8) {
				return Encoding.GetEncoding(65001);
			} else {
				return this.getAutoEncoding(filePath);
			}
		}

		public override DataTable GetTable(string name) {
			return this.GetTable1(name);
		}

		private DataTable GetTable1(string name) {
			return this.GetTableOnColumn(name);
		}

		/// <summary>
		/// Reads every line first and splits each one twice. The first pass finds the column count,
		/// and the second fills the rows, because columns must exist before cells are set by index.
		/// </summary>
		public DataTable GetTableOnColumn(string name) {
			DataTable dataTable = new DataTable();
			// When no path is stored yet, it is taken from the URI and kept in filePath for later
			// calls. With no URI, the result is an empty table with no columns.
			if (string.IsNullOrEmpty(this.filePath)) {
				if (this.GetUri() == null) {
					return dataTable;
				}
				this.filePath = this.GetUri().LocalPath;
			}
			List<string> list = new List<string>();
			bool splitColumns = !this.NoSplit;
			string[] split = this.getSplit();
			int columnCount = 0;
			try {
				Encoding encoding = this.getEncoding(this.filePath);
				using (FileStream fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read)) {
					// This StreamReader constructor still detects a byte order mark, so a BOM in
					// the file overrides the encoding chosen here.
					using (StreamReader streamReader = new StreamReader(fileStream, encoding)) {
						while (!streamReader.EndOfStream) {
							string line = streamReader.ReadLine();
							if (splitColumns) {
								// StringSplitOptions.None keeps empty pieces, so "a,,b" yields
								// three cells and an empty line yields one empty cell.
								string[] pieces = line.Split(split, StringSplitOptions.None);
								if (pieces == null) {
									pieces = new string[0];
								}
								// The column count is the widest line. For lines "a,b" and
								// "x,y,z", it is 3.
								columnCount = Math.Max(columnCount, pieces.Length);
							}
							list.Add(line);
						}
					}
				}
				// With no splitting, the whole line goes into a single column.
				if (!splitColumns) {
					columnCount = 1;
				}
				List<string> columnNameSuffix = base.GetColumnNameSuffix(columnCount);
				for (int i = 0; i < columnCount; i++) {
					dataTable.Columns.Add("列" + columnNameSuffix[i]);
				}
				using (List<string>.Enumerator enumerator = list.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						string line = enumerator.Current;
						DataRow dataRow = dataTable.NewRow();
						if (splitColumns) {
							string[] pieces = line.Split(split, StringSplitOptions.None);
							if (pieces == null) {
								pieces = new string[0];
							}
							for (int j = 0; j < pieces.Length; j++) {
								// Shorter lines leave their trailing cells at DBNull. In the
								// example above, the row for "a,b" has DBNull in its third column.
								dataRow[j] = pieces[j];
							}
						} else {
							dataRow[0] = line;
						}
						dataTable.Rows.Add(dataRow);
					}
				}
				// The row-to-column transposition is applied only to a non-empty table.
				if (dataTable.Rows.Count > 0 && this.RowToCol) {
					return base.TransRowAsCol(dataTable, false);
				}
				return dataTable;
			} catch (Exception ex) {
				// Any read or parse failure is passed to OnError, and the table built so far is
				// returned instead of throwing.
				base.OnError(ex);
			}
			return dataTable;
		}

		private DataTable GetTableOnRow(string name) {
			DataTable dataTable = new DataTable();
			if (string.IsNullOrEmpty(this.filePath)) {
				if (this.GetUri() == null) {
					return dataTable;
				}
				this.filePath = this.GetUri().LocalPath;
			}
			List<string> list = new List<string>();
			bool noLine = this.NoLine;
			string[] split = this.getSplit();
			int columnCount = 1;
			StringBuilder stringBuilder = new StringBuilder();
			string allText = "";
			try {
				Encoding encoding = this.getEncoding(this.filePath);
				using (FileStream fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read)) {
					using (StreamReader streamReader = new StreamReader(fileStream, encoding)) {
						while (!streamReader.EndOfStream) {
							string line = streamReader.ReadLine();
							list.Add(line);
						}
					}
				}
				using (List<string>.Enumerator enumerator = list.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						string line = enumerator.Current;
						stringBuilder.Append(line);
					}
				}
				allText = stringBuilder.ToString();
				List<string> columnNameSuffix = this.GetColumnNameSuffix(columnCount);
				for (int i = 0; i < columnCount; i++) {
					dataTable.Columns.Add("列" + columnNameSuffix[i]);
				}
				string[] pieces = allText.Split(split, StringSplitOptions.None);
				for (int j = 0; j < pieces.Length; j++) {
					string piece = pieces[j];
					DataRow dataRow = dataTable.NewRow();
					dataRow[0] = piece;
					dataTable.Rows.Add(dataRow);
				}
				if (dataTable.Rows.Count > 0 && this.RowToCol) {
					return this.TransRowAsCol(dataTable, false);
				}
				return dataTable;
			} catch (Exception ex) {
				this.OnError(ex);
			}
			return dataTable;
		}

		/// <summary>
		/// Opens the file separately, before the main read, and inspects up to the first four bytes
		/// for a byte order mark. Without a recognised mark, it falls back to GB2312.
		/// </summary>
		private Encoding getAutoEncoding(string filePath) {
			Encoding encoding = Encoding.GetEncoding("GB2312");
			try {
				FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				byte[] header = new byte[4];
				fileStream.Read(header, 0, header.Length);
				byte bomFF = 255;
				byte bomFE = 254;
				byte bomEF = 239;
				byte bomBB = 187;
				byte bomBF = 191;
				// FF FE selects little-endian UTF-16, FE FF selects big-endian, and EF BB BF
				// selects UTF-8. The UTF-8 mark needs three bytes, while the other two need only
				// two.
				if (header[0] == bomFF && header[1] == bomFE) {
					encoding = Encoding.Unicode;
				} else if (header[0] == bomFE && header[1] == bomFF) {
					encoding = Encoding.BigEndianUnicode;
				} else if (header[0] == bomEF && header[1] == bomBB && header[2] == bomBF) {
					encoding = Encoding.UTF8;
				} else {
					encoding = Encoding.GetEncoding("GB2312");
				}
				fileStream.Close();
			} catch (Exception e) {
				// A failure here is only written to the console, and the GB2312 default set before
				// the try is returned.
				Console.WriteLine(e.ToString());
			}
			return encoding;
		}

		/// <summary>
		/// Raises the base notifications in order: table names, then column names, then content.
		/// The URI-change flag is passed to the first two.
		/// </summary>
		protected override void OnFileChanged(bool isUriChanged, string path) {
			this.Destory();
			base.OnTableNamesUpdate(isUriChanged);
			base.OnTableColumnNameUpdate(isUriChanged);
			base.OnTableContentUpdate();
		}

		protected override void OnUriChanged(Uri uri) {
		}

		public override void Destory() {
		}

		/// <summary>
		/// Dialog filter in "label|pattern" form, which limits the picker to .txt files.
		/// </summary>
		public override string GetOpenFileFilter() {
			return "文本文件|*.txt";
		}
	}
}
