using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// One named value with a default; a change source such as an animation may override it with a
    /// dynamic value that Value returns while the source stays attached.
    /// </summary>
    public class GraphicsProperty : GraphicsBase, IChangeEvent
    {
        private string m_Name;
        private object m_Value;
        private object m_DefaultValue;
        IChangeEvent m_Parent;
        private Type m_Type;
        private object m_PreviousValue;
        private object m_DynamicValue;
        private IChangeSource _m_ChangeSource;
        public virtual IChangeSource m_ChangeSource
        {
            get { return _m_ChangeSource; }
            // Moves the ActiveChanged subscription from the old source to the new one; removal
            // works because delegates to the same method and target are equal.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                var cHandler = new ActiveChangedEventHandler(m_ChangeSource_ActiveChanged);
                if (_m_ChangeSource != null)
                {
                    _m_ChangeSource.ActiveChanged -= cHandler;
                }
                _m_ChangeSource = value;
                if (_m_ChangeSource != null)
                {
                    _m_ChangeSource.ActiveChanged += cHandler;
                }
            }
        }


        /// <summary>
        /// When set, dynamic values are also written into the static value, so overrides persist.
        /// </summary>
        private bool m_StaticOnly = false;

        public bool StaticOnly
        {
            get { return m_StaticOnly; }
            set
            {
                m_StaticOnly = value;
            }
        }

        /// <summary>
        /// Gets property name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Gets or sets property value.
        /// </summary>
        public object Value
        {
            get
            {
                if (m_ChangeSource != null)
                {
                    return m_DynamicValue;
                }
                return m_Value;
            }
            set
            {
                // Always static;
                SetValue(value, null);
            }
        }

        /// <summary>
        /// Gets value ignoring any active changeste.
        /// </summary>
        public object StaticValue
        {
            get { return m_Value; }
        }

        public object DefaultValue
        {
            get { return m_DefaultValue; }
        }

        /// <summary>
        /// Gets property type.
        /// </summary>
        public Type Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Gets previous value of this property, that was changed last time.
        /// </summary>
        public object PreviousValue
        {
            get { return m_PreviousValue; }
        }

        /// <summary>
        /// Gets change source
        /// </summary>
        public IChangeSource CurrentChangeSource
        {
            get { return m_ChangeSource; }
        }

        /// <summary>
        /// Initializes property.
        /// </summary>
        /// <param name="p">The parent property list.</param>
        /// <param name="name">The name of property.</param>
        /// <param name="value">The object to be used as value.</param>
        public GraphicsProperty(GraphicsProperties p, string name, object value)
        {
            m_Parent = p;
            m_Name = name;
            m_Value = value;
            // add clone of default  value
            if (value is ICloneable)
            {
                var cv = (ICloneable)value;
                m_DefaultValue = cv.Clone();
            }
            else
            {
                m_DefaultValue = value;
            }
            m_Type = m_Value.GetType();
            ConfigureParent(m_Value);
        }

        /// <summary>
        /// Initializes property.
        /// </summary>
        /// <param name="p">The parent property list.</param>
        /// <param name="name">The name of property.</param>
        /// <param name="t">Type of the property</param>
        public GraphicsProperty(GraphicsProperties p, string name, Type t)
        {
            m_Parent = p;
            m_Name = name;
            m_Value = null;
            m_DynamicValue = null;
            m_Type = t;
        }

        #region "Properties"

        /// <summary>
        /// Checks if default value is the same as value.
        /// </summary>
        public bool IsDefault()
        {
            if (m_DefaultValue is null)
            {
                if (m_Value is null)
                    return true;
                return false;
            }
            if (Operators.ConditionalCompareObjectEqual(m_Value, m_DefaultValue, false))
                return true;
            return false;
        }

        /// <summary>
        /// Sets current value as default.
        /// </summary>
        public void SetAsDefault()
        {
            m_DefaultValue = m_Value;
        }

        /// <summary>
        /// With a source the value goes only to the dynamic slot and the source takes over; without
        /// one it replaces the static value, keeping the old one as previous.
        /// </summary>
        public void SetValue(object value, IChangeSource src, bool skipEvent = false)
        {
            if (src != null)
            {
                // Dynamic
                if (!ValueEquals(m_DynamicValue, value))
                {
                    m_DynamicValue = value;
                    if (m_StaticOnly)
                    {
                        m_Value = m_DynamicValue;
                    }
                    m_ChangeSource = src;
                    ConfigureParent(m_DynamicValue);
                    if (skipEvent == false)
                    {
                        DoPropertyChanged(src);
                    }
                }
                else if (m_DynamicValue != value)
                {
                    // Values are the same, but reference is different
                    // dispose the old
                    DisposeValue(ref value);
                }
            }
            else
            {
                // Static
                if (!ValueEquals(m_Value, value))
                {
                    // Values are not the same at all
                    // Dispose last previous value unless it is still kept as default
                    if (!ReferenceEquals(m_PreviousValue, m_DefaultValue))
                    {
                        DisposeValue(ref m_PreviousValue);
                    }
                    // set as previous value
                    m_PreviousValue = m_Value;
                    // Set current value
                    m_Value = value;
                    // Update dynamic if no change source provided
                    if (m_ChangeSource == null)
                    {
                        m_DynamicValue = value;
                    }
                    ConfigureParent(m_Value);
                    if (skipEvent == false)
                    {
                        DoPropertyChanged(null);
                    }
                }
                else if (m_Value != value)
                {
                    // Values are the same, but reference is different
                    // dispose the old
                    DisposeValue(ref value);
                }
            }
        }

        /// <summary>
        /// Compares two values, supporting null references
        /// </summary>
        public static bool ValueEquals(object a, object b)
        {
            if (a is null)
            {
                if (b is null)
                    return true;
                return false;
            }
            if (b is null)
            {
                if (a is null)
                    return true;
                return false;
            }
            if (Operators.ConditionalCompareObjectEqual(a, b, false))
                return true;
            return false;
        }

        /// <summary>
        /// Configures new parent for property based on value
        /// </summary>
        private void ConfigureParent(object value)
        {
            // Nested bags and lists report their changes through this property.
            if (value != null & value is IChangeEvent)
            {
                ((IChangeEvent)value).SetParent(this);
            }
        }

        /// <summary>
        /// Fires event that property changed.
        /// </summary>
        private void DoPropertyChanged(IChangeSource c)
        {
            if (m_Parent != null)
            {
                m_Parent.OnPropertyChanged(new GraphicsPropertyEventArgs(this, c));
            }
        }

        /// <summary>
        /// Handles property change on subproperty
        /// </summary>
        private void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (m_Parent != null)
            {
                m_Parent.OnPropertyChanged(new GraphicsPropertyEventArgs(this, e));
            }
        }

        void IChangeEvent.OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            OnPropertyChanged(e);
        }

        private void SetParent(IChangeEvent e)
        {
            m_Parent = e;
        }

        void IChangeEvent.SetParent(IChangeEvent e)
        {
            SetParent(e);
        }

        #endregion

        /// <summary>
        /// Compares two properties for inequality.
        /// </summary>
        /// <param name="x">First property.</param>
        /// <param name="y">Second property.</param>
        /// <returns>True if properties are not equal, false otherwise.</returns>
        public static bool operator !=(GraphicsProperty x, GraphicsProperty y)
        {
            if (x == y)
                return false;
            return true;
        }


        /// <summary>
        /// Compares two properties for equality.
        /// </summary>
        /// <param name="x">First property.</param>
        /// <param name="y">Second property.</param>
        /// <returns>True if properties are the same, false otherwise.</returns>
        public static bool operator ==(GraphicsProperty x, GraphicsProperty y)
        {
            if (x?.Name == y?.Name)
            {
                if (Operators.ConditionalCompareObjectEqual(x?.Value, y?.Value, false))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// When the source goes inactive, the override is dropped and listeners are told the value
        /// fell back to the static one.
        /// </summary>
        private void m_ChangeSource_ActiveChanged(object sender, EventArgs e)
        {
            // No change source is active, so reset changes.

            if (!m_ChangeSource.IsActive() == true)
            {
                m_DynamicValue = m_Value;
                m_ChangeSource = null;
                m_Parent.OnPropertyChanged(new GraphicsPropertyEventArgs(this));
            }
        }

        protected override void DisposeInternal()
        {
            DisposeValue(ref m_Value);
            DisposeValue(ref m_PreviousValue);
            DisposeValue(ref m_DefaultValue);
            m_ChangeSource = null;
            base.DisposeInternal();
        }

        /// <summary>
        /// Disposes disposable values and clears the slot in any case.
        /// </summary>
        private void DisposeValue(ref object v)
        {
            if (v != null)
            {
                if (v is IDisposable)
                {
                    ((IDisposable)v).Dispose();
                }
                v = null;
            }
        }
    }

    /// <summary>
    /// Event for when property was changed
    /// </summary>
    public class GraphicsPropertyEventArgs : EventArgs
    {
        public GraphicsProperty Property;
        public GraphicsPropertyEventArgs SubProperty;
        public IChangeSource Source;

        /// <summary>
        /// Initializes event args
        /// </summary>
        public GraphicsPropertyEventArgs(GraphicsProperty p, IChangeSource src)
        {
            Property = p;
            Source = src;
            SubProperty = null;
        }

        /// <summary>
        /// Initializes event args with source null
        /// </summary>
        public GraphicsPropertyEventArgs(GraphicsProperty p)
        {
            Property = p;
            Source = null;
            SubProperty = null;
        }

        /// <summary>
        /// Intializes args with subproperty
        /// </summary>
        public GraphicsPropertyEventArgs(GraphicsProperty p, GraphicsPropertyEventArgs sb)
        {
            Property = p;
            if (sb != null)
            {
                Source = sb.Source;
                SubProperty = sb;
            }

        }

        /// <summary>
        /// Gets the deepest most nested sub property
        /// </summary>
        public GraphicsProperty GetProperty()
        {
            if (SubProperty is null)
                return Property;
            else
                return SubProperty.GetProperty();
        }
        /// <summary>
        /// Qualifies name with deepest possible property
        /// </summary>
        public string GetSourceName(ref GraphicsProperty p)
        {
            if (SubProperty is null)
            {
                p = Property;
                return p.Name;
            }
            else
            {
                return Property.Name + "." + SubProperty.GetSourceName(ref p);
            }
        }
    }
}
