/*
 * Defines an abstract AvalonDock anchorable pane that holds view-model state for a themed tool
 * window. That state covers observable category and material lists, the current selections,
 * boolean toggles for toolbar features, a custom title and color, and commands that subclasses may
 * supply. Every settable property goes through Set, which raises PropertyChanged only when the
 * value actually changes. The constructor turns off tabbed docking and closing, assigns a
 * ContentId built from the runtime type name, and applies the unlocked parameters. Lock and UnLock
 * switch the pane's move, float, hide and close flags between two parameter sets that subclasses
 * can override.
 */
using AvalonDock.Layout;
using AvalonDock.Themes.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace AvalonDock.Themes
{
    public abstract class NortaRixLayoutAnchorable : LayoutAnchorable
    {
        /// <summary>
        /// Get-only and created once per instance, so bound views keep the same collection
        /// reference while items are added or removed in place.
        /// </summary>
        public ObservableCollection<CategoryUIInfo> Categorys { get; } = new ObservableCollection<CategoryUIInfo>();
        public ObservableCollection<MaterialUIInfo> Materials { get; } = new ObservableCollection<MaterialUIInfo>();
        /// <summary>
        /// These virtual get-only commands return null in this class unless a subclass overrides
        /// them.
        /// </summary>
        public virtual ICommand AddCategoryCommand { get; }
        public virtual ICommand FullscCommand { get; }
        public virtual ICommand PauseAllCommand { get; }
        public virtual ICommand ChangeTransitionTypeCommand { get; }
        private ICommand _floatCommand;
        public ICommand FloatOrDockCommand
        {
            get
            {
                // Created on first read and then cached. Executing it docks a floating pane or
                // floats a docked one, and does nothing while CanFloat is false, which is the
                // state Lock sets.
                return _floatCommand ?? (_floatCommand = new RelayCommand((e) =>
                {
                    if (!CanFloat) return;
                    if (IsFloating)
                    {
                        Dock();
                    }
                    else
                    {
                        Float();
                    }
                }));
            }
            // Subclasses may replace the command. Assigning null makes the next read create the
            // default again.
            protected set => _floatCommand = value;
        }
        public virtual ICommand SettingCommand { get; }
        public virtual ICommand GuidelinesCommand { get; }
        public virtual ICommand ChangeItemSizeCommand { get; }

        /// <summary>
        /// This toggle starts true, while the other feature toggles below start false.
        /// </summary>
        private bool _canFloatOrDock = true;
        public bool CanFloatOrDock { 
            get
            {
                return _canFloatOrDock;
            }
            set
            {
                Set(ref _canFloatOrDock,  value);
            }
        }
        private bool _canSetting;
        public bool CanSetting
        {
            get { return _canSetting; }
            set { Set(ref _canSetting, value); }
        }
        private bool _canPauseAll;
        public bool CanPauseAll
        {
            get { return _canPauseAll; }
            set { Set(ref _canPauseAll, value); }
        }
        private bool _canChangeItemSize;
        public bool CanChangeItemSize
        {
            get { return _canChangeItemSize; }
            set { Set(ref _canChangeItemSize, value); }
        }
        private bool _canChangeTransitionType;
        public bool CanChangeTransitionType
        {
            get { return _canChangeTransitionType; }
            set { Set(ref _canChangeTransitionType, value); }
        }
        private bool _canCategory;
        public bool CanCategory
        {
            get { return _canCategory; }
            set { Set(ref _canCategory, value); }
        }
        private bool _canMaterial;
        public bool CanMaterial
        {
            get { return _canMaterial; }
            set { Set(ref _canMaterial, value); }
        }
        private int _customBackColor;
        public int CustomBackColor
        {
            get { return _customBackColor; }
            set { Set(ref _customBackColor, value); }
        }
        private string _customTitle;
        public string CustomTitle
        {
            get { return _customTitle; }
            set { Set(ref _customTitle, value); }
        }
        private bool _isCustomTitle;
        public bool IsCustomTitle
        {
            get { return _isCustomTitle; }
            set { Set(ref _isCustomTitle, value); }
        }
        private bool _canFullsc;
        public bool CanFullsc
        {
            get { return _canFullsc; }
            set { Set(ref _canFullsc, value); }
        }
        private bool _canGuidelines;
        public bool CanGuidelines
        {
            get { return _canGuidelines; }
            set { Set(ref _canGuidelines, value); }
        }
        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default, so reference types such as
        /// CategoryUIInfo compare by reference. CallerMemberName supplies the calling property's
        /// name. Returns true only when the value was stored and the notification raised.
        /// </summary>
        protected bool Set<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                RaisePropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        private CategoryUIInfo _selectedCategory;
        public CategoryUIInfo SelectedCategory
        {
            get { return _selectedCategory; }
            set { Set(ref _selectedCategory, value); }
        }
        private MaterialUIInfo _selectedMaterial;
        public MaterialUIInfo SelectedMaterial
        {
            get { return _selectedMaterial; }
            set { Set(ref _selectedMaterial, value); }
        }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _transitionText = "";
        public string TransitionText
        {
            get { return _transitionText; }
            set { Set(ref _transitionText, value); }
        }

        public NortaRixLayoutAnchorable()
        {
            // UnLock, called below, sets CanClose false again and sets CanMove and CanFloat true.
            CanDockAsTabbedDocument = false;
            CanClose = false;
            // Gives each subclass its own fixed id, which AvalonDock uses to match the pane across
            // layout saves and loads. For example, a subclass named ToolPane gets "ToolPane_"
            // followed by the constant suffix.
            ContentId = GetType().Name + "_A73C43B3-51E9-4258-B2D7-E99558DED64B";
            UnLock();
        }
        /// <summary>
        /// Builds a new object on every read, so changing a returned instance has no lasting
        /// effect; override the property to change the locked flags.
        /// </summary>
        public virtual AnchorableLockParam LockParam
        {
            get
            {
                return new AnchorableLockParam()
                {
                    CanClose = false,
                    CanFloat = false,
                    CanHide = false,
                    CanMove = false
                };
            }
        }
        public virtual AnchorableLockParam UnLockParam
        {
            get
            {
                return new AnchorableLockParam()
                {
                    CanClose = false,
                    CanFloat = true,
                    CanHide = false,
                    CanMove = true
                };
            }
        }
        /// <summary>
        /// true applies LockParam and false applies UnLockParam; both are read through the virtual
        /// properties, so subclass overrides take effect.
        /// </summary>
        public void SetLock(bool isLock)
        {
            SetLockParam(isLock ? LockParam : UnLockParam);
        }
        public void Lock()
        {
            SetLock(true);
            var isFloat = IsFloating;
        }
        public void UnLock()
        {
            SetLock(false);
        }
        /// <summary>
        /// Copies all four flags onto the base anchorable's properties.
        /// </summary>
        private void SetLockParam(AnchorableLockParam param)
        {
            CanMove = param.CanMove;
            CanFloat = param.CanFloat;
            CanHide = param.CanHide;
            CanClose = param.CanClose;
        }
    }
    /// <summary>
    /// Carries the four capability flags. When not set explicitly, CanMove and CanFloat default to
    /// true and CanHide and CanClose default to false.
    /// </summary>
    public sealed class AnchorableLockParam
    {
        public bool CanMove { get; set; } = true;
        public bool CanFloat { get; set; } = true;
        public bool CanHide { get; set; }
        public bool CanClose { get; set; }
    }
}
