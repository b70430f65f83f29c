/*
 * Stores the name of another object in its Object property and keeps CurrentObject pointing at the
 * object of that name. Each change to Object triggers a lookup through the composition's
 * FindObject, but only when the composition is a GraphicsCompositionRenderBase; otherwise
 * CurrentObject becomes null.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsObjectReference : GraphicsCompositionProperties
    {
        public const string OBJECT_PROPERTY = "Object";
        protected GraphicsObject m_Object;

        public string Object
        {
            get { return Conversions.ToString(GetProperty(OBJECT_PROPERTY).Value); }
            set { GetProperty(OBJECT_PROPERTY).Value = value; }
        }

        public GraphicsObject CurrentObject
        {
            get { return m_Object; }
        }

        public GraphicsObjectReference(GraphicsCompositionBase c)
            : base(c)
        {
            // AddProperty raises no change event, so CurrentObject stays null until Object is set
            // or RefreshObject is called.
            AddProperty(OBJECT_PROPERTY, "");
        }

        protected GraphicsProperties GetObject()
        {
            if (m_Composition != null && m_Composition is GraphicsCompositionRenderBase)
            {
                string n = Object;
                return ((GraphicsCompositionRenderBase)m_Composition).FindObject(n);
            }
            return null;
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            if (e.Property.Name == OBJECT_PROPERTY)
            {
                // Resolved before the base propagates the change, so listeners up the chain
                // already see the new CurrentObject.
                RefreshObject();
            }
            base.OnPropertyChanged(e);
        }

        public void RefreshObject()
        {
            m_Object = (GraphicsObject)GetObject();
        }
    }
}
