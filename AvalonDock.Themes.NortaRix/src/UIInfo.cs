/*
 * Provides item view models for material and category entries. Each one raises PropertyChanged
 * only when a property actually changes. Each exposes lazily created commands that forward UI
 * actions to plain events, with the item itself as sender. CategoryUIInfo also handles drag and
 * drop: DragEnterCommand passes the drag event on, and DropCommand parses the dropped text as an
 * integer index before raising DropHandler.
 */
using AvalonDock.Themes.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AvalonDock.Themes
{
    /// <summary>
    /// A material entry with a number and display text; ChangeMaterialCommand reports selection
    /// through ChangeMaterialHandler.
    /// </summary>
    public class MaterialUIInfo : INotifyPropertyChanged
    {
        public event System.EventHandler ChangeMaterialHandler;

        private int m_No;
        public int No
        {
            get { return m_No; }
            set
            {
                // Assigning the same value raises no notification.
                if (value == m_No) return;
                m_No = value;
                OnPropertyChanged(nameof(No));
            }
        }

        private string m_Text;
        public string Text
        {
            get { return m_Text; }
            set
            {
                // String == compares by value, so assigning equal text, or null over null, raises
                // nothing.
                if (value == m_Text) return;
                m_Text = value;
                OnPropertyChanged(nameof(Text));
            }
        }


        private System.Windows.Input.ICommand m_ChangeMaterialCommand = null;
        public System.Windows.Input.ICommand ChangeMaterialCommand
        {
            get
            {
                // Created on first read and cached. The command parameter is ignored, and with no
                // subscribers executing it does nothing.
                return m_ChangeMaterialCommand ?? (m_ChangeMaterialCommand = new RelayCommand((e) =>
                {
                    if (ChangeMaterialHandler is not null)
                        ChangeMaterialHandler(this, EventArgs.Empty);
                }));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores and notifies only when the value differs. Returns whether the value was stored.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// A category entry with text, an integer color value and a number. Its commands raise events
    /// for selection, opening settings, drag-enter and drop.
    /// </summary>
    public class CategoryUIInfo : INotifyPropertyChanged
    {
        public event System.EventHandler ChangeCategoryHandler;
        public event System.EventHandler ShowCategorySettingHandler;
        public event System.EventHandler<System.Windows.DragEventArgs> DragEnterHandler;
        public event System.EventHandler<int> DropHandler;

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (value == _text) return;
                _text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        private int _argb;
        public int Argb
        {
            get { return _argb; }
            set
            {
                if (value == _argb) return;
                _argb = value;
                OnPropertyChanged(nameof(Argb));
            }
        }

        private int _no;
        public int No
        {
            get { return _no; }
            set
            {
                if (value == _no) return;
                _no = value;
                OnPropertyChanged(nameof(No));
            }
        }

      
        private System.Windows.Input.ICommand m_ChangeCategoryCommand = null;
        public System.Windows.Input.ICommand ChangeCategoryCommand
        {
            get
            {
                return m_ChangeCategoryCommand ?? (m_ChangeCategoryCommand = new RelayCommand((e) =>
                {
                    if (ChangeCategoryHandler is not null)
                        ChangeCategoryHandler(this, EventArgs.Empty);
                }));
            }
        }
        private System.Windows.Input.ICommand m_ShowCategorySettingCommand = null;

        public System.Windows.Input.ICommand ShowCategorySettingCommand
        {
            get
            {
                return m_ShowCategorySettingCommand ?? (m_ShowCategorySettingCommand = new RelayCommand((e) =>
                {
                    if (ShowCategorySettingHandler is not null)
                        ShowCategorySettingHandler(this, EventArgs.Empty);
                }));
            }
        }

        private System.Windows.Input.ICommand m_DragEnterCommand = null;
        public System.Windows.Input.ICommand DragEnterCommand
        {
            get
            {
                // The parameter must be the DragEventArgs of the drag event, because e.Data is
                // dereferenced without a null check.
                return m_DragEnterCommand ?? (m_DragEnterCommand = new RelayCommand<System.Windows.DragEventArgs>((e) =>
                {
                    // Text data that already has the Move effect keeps Move, and other cases leave
                    // Effects as they arrived. DragEnterHandler is raised in every case.
                    if (e.Data.GetDataPresent(System.Windows.DataFormats.Text)
                        && e.Effects == System.Windows.DragDropEffects.Move)
                    {
                        e.Effects = System.Windows.DragDropEffects.Move;
                    }
                    if (DragEnterHandler is not null)
                        DragEnterHandler(this, e);
                }));
            }
        }
        private System.Windows.Input.ICommand m_DropCommand = null;
        public System.Windows.Input.ICommand DropCommand
        {
            get
            {
                return m_DropCommand ?? (m_DropCommand = new RelayCommand<System.Windows.DragEventArgs>((e) =>
                {
                    // If no text is present, GetData yields null, TryParse fails and no event is
                    // raised. For example, dropped text "3" raises DropHandler with 3, "-1" raises
                    // it with -1, and "abc" raises nothing.
                    var dragData = e.Data.GetData(System.Windows.DataFormats.Text)?.ToString();
                    int index = -1;
                    if (!int.TryParse(dragData, out index)) return;

                    if (DropHandler is not null)
                        DropHandler(this, index);
                }));
            }
        }
      
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Same store-and-notify rule as the property setters. Returns true only when the value
        /// changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
