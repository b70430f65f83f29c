/*
 * Declares the message names shared by the title-editor pipe client and server. It also declares a
 * command-argument record that can be read from a JSON file.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;

namespace GraphicsEngine
{
	public abstract class SignalGTTitleBase
	{
		protected const string PIPE_NAME = "NORTARIX_TITLE_EDITOR_CHANNEL";
		protected const string COMPOSITION_XML = "COMPOSITION_XML";
		protected const string PROPERTY_CHANGE_JSON = "PROPERTY_CHANGE_JSON";
		protected const string ANIMATION_JSON = "ANIMATION_JSON";
		protected const string GRAPHICS_EVENT_ITEM_JSON = "GRAPHICS_EVENT_ITEM_JSON";
		protected const string INIT = "INIT";
		protected const string SEND_SHARED_HANDLE = "SEND_SHARED_HANDLE";
		protected const string UPDATE_RENDER_TYPE = "UPDATE_RENDER_TYPE";
		protected const string RESTORE_SRC_XML = "RESTORE_SRC_XML";
		protected const string SAVE_SRC = "SAVE_SRC";
		protected const string SAVE_SRC_RESULT = "SAVE_SRC_RESULT";
		protected const string RESIZE = "RESIZE";
		protected const string RELOAD_GTZIP = "RELOAD_GTZIP";
	}

	public class SignalCommandArgs
	{
		/// <summary>
		/// Process-wide slot for the active arguments; it starts null.
		/// </summary>
		public static SignalCommandArgs Current { get; set; } = null;

		public int SourceId { get; set; } = 0;
		public string GTZipPath { get; set; }

		public string Title { get; set; } = string.Empty;
		public string PipeName { get; set; }
		public bool Editor { get; set; } = false;

		public long MainWindowHandle { get; set; } = 0;

		public bool ShowInTaskbar { get; set; } = false;
		public int FormBorderStyle { get; set; } = 0;
		public bool DefaultVisible { get; set; } = false;

		/// <summary>
		/// Returns true only when the path has a .json extension, the file exists, reading does not
		/// throw and the text is non-empty. Args then holds the deserialized result. Every other
		/// case returns false with args null.
		/// </summary>
		public static bool TryConvert(string jsonFilePath, bool deleteAfterRead, out SignalCommandArgs args)
		{
			args = null;
			if (string.IsNullOrEmpty(jsonFilePath))
			{
				return false;
			}

			// Lowercasing lets .JSON or .Json match as well.
			string ext = System.IO.Path.GetExtension(jsonFilePath)?.ToLower() ?? "";
			if (!string.IsNullOrEmpty(ext) && ext == ".json")
			{
				if (System.IO.File.Exists(jsonFilePath))
				{
					try
					{
						string json = System.IO.File.ReadAllText(jsonFilePath);
						if (!string.IsNullOrEmpty(json))
						{
							args = Newtonsoft.Json.JsonConvert.DeserializeObject<SignalCommandArgs>(json);
							return true;
						}
					}
					catch
					{
						return false;
					}
				}
			}
			return false;
		}
	}
}
