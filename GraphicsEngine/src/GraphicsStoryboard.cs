/*
 * Holds an ordered list of animation builders for one event type, with builders grouped per object
 * name. A builder's slot is its position among that object's builders. SetAnimationBuilderByIndex
 * keeps earlier slots filled with "None" builders, while Build runs every builder on a timeline
 * with the storyboard's type. CopyTo clones the list into another storyboard, optionally reversed.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Storyboard", true)]
    public class GraphicsStoryboard : GraphicsCompositionProperties
    {
        public const string ANIMATIONS_PROPERTY = "Animations";
        public const string TYPE_PROPERTY = "Type";
        public const string DATA_NAME_PROPERTY = "DataName";
        public const string NONE_BUILDER = "None";
        public GraphicsEventType Type {
            get {
                // The stored value is converted to an integer and then cast to the enum.
                return (GraphicsEventType)Conversions.ToInteger(GetProperty(TYPE_PROPERTY).Value);
            }
            set {
                GetProperty(TYPE_PROPERTY).Value = value;
            }
        }
        public string DataName {
            get {
                return Conversions.ToString(GetProperty(DATA_NAME_PROPERTY).Value);
            }
            set {
                // Null is stored as an empty string, so the getter never returns null.
                if (value == null) value = "";
                GetProperty(DATA_NAME_PROPERTY).Value = value;
            }
        }
        public GraphicsPropertiesList Animations {
            get {
                return (GraphicsPropertiesList)GetProperty(ANIMATIONS_PROPERTY).Value;
            }
            set {
                GetProperty(ANIMATIONS_PROPERTY).Value = value;
            }
        }
        public GraphicsStoryboard(GraphicsCompositionBase c) : base(c)
        {
            AddProperty(ANIMATIONS_PROPERTY, new GraphicsPropertiesList());
            AddProperty(TYPE_PROPERTY, GraphicsEventType.TransitionIn);
            AddProperty(DATA_NAME_PROPERTY, "");
        }
        public static GraphicsType[] GetCompatibleAnimationBuilders(GraphicsEventType t)
        {
            List<GraphicsType> ret = new List<GraphicsType>();
            GraphicsType[] list = GraphicsXML.GetTypes(typeof(GraphicsAnimationBuilder));
            foreach (GraphicsType type in list)
            {
                if (type.Attribute is GraphicsAnimationBuilderXMLAttribute)
                {
                    GraphicsAnimationBuilderXMLAttribute attr = ((GraphicsAnimationBuilderXMLAttribute)type.Attribute);
                    // Continuous events accept continuous builders and every other event type
                    // accepts fixed ones. Builders marked All match any event type.
                    if (attr.Type == GetAnimationBuilderType(t) | attr.Type == GraphicsAnimationBuilderType.All)
                    {
                        ret.Add(type);
                    }
                }
            }
            return ret.ToArray();
        }
        public static GraphicsAnimationBuilderType GetAnimationBuilderType(GraphicsEventType t)
        {
            if (t == GraphicsEventType.Continuous) {
                return GraphicsAnimationBuilderType.Continuous;
            }
            else {
                return GraphicsAnimationBuilderType.Fixed;
            }
        }

        public bool HasAnimations()
        {
            for (int i = 0; i <= Animations.Count - 1; ++i) {
                // True when at least one entry is not a NoneTransition. An empty list gives false.
                if (!(Animations[i] is NoneTransition)) {
                    return true;
                }
            }
            return false;
        }

        public void ClearUnusedAnimations()
        {
            // Runs backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = Animations.Count - 1; i >= 0; --i) {
                var anim = (GraphicsAnimationBuilder)Animations[i];
                if (anim != null) {
                    anim.RefreshObject();
                    // Removes a builder whose object no longer resolves after refreshing. Null
                    // entries are skipped.
                    if (anim.CurrentObject == null) {
                        this.Animations.RemoveAt(i);
                    }
                }
            }
        }

        public void SetAnimationBuilderByIndex(int index, GraphicsAnimationBuilder newt)
        {
            GraphicsAnimationBuilder[] current = GetAnimationBuildersForObject(newt.Object);
            int cnt = current.Length;
            // An existing builder in that slot calls CopyTo with newt before it is removed, and
            // the count drops by one.
            if (cnt > index) {
                current[index].CopyTo(newt);
                Animations.Remove(current[index]);
                cnt -= 1;
            }
            switch (index) {
                case 0:
                    // first
                    Animations.Insert(0, newt);
                    break;
                case 1:
                    // second
                    if (cnt == 0) {
                        // if first not exists, insert none
                        Animations.Insert(0, Create(NONE_BUILDER, newt.Object));
                    }
                    Animations.Insert(1, newt);
                    break;
                default:
                    // others
                    if (cnt == 0 | cnt == 1) {
                        // if first or second not exists, insert none
                        Animations.Add(Create(NONE_BUILDER, newt.Object));
                    }
                    if (cnt == 0) {
                        // if first not exists, insert none
                        Animations.Add(Create(NONE_BUILDER, newt.Object));
                    }
                    Animations.Add(newt);
                    break;
            }
        }

        private GraphicsAnimationBuilder Create(string transitionName, string obj)
        {
            GraphicsAnimationBuilder ret = Create(transitionName);
            ret.Object = obj;
            return ret;
        }

        public GraphicsAnimationBuilder Create(string transitionName)
        {
            // The builder type is looked up by its registered XML name.
            return (GraphicsAnimationBuilder)GraphicsXML.CreateByName(transitionName, m_Composition);
        }

        public GraphicsAnimationBuilder[] GetAnimationBuildersForObject(string objectName)
        {
            List<GraphicsAnimationBuilder> ret = new List<GraphicsAnimationBuilder>();
            GraphicsPropertiesList list = Animations;
            for (int i = 0; i <= list.Count - 1; i++) {
                GraphicsAnimationBuilder builder = (GraphicsAnimationBuilder)list[i];
                // Case-sensitive match. Order in the list decides each builder's slot number.
                if (Operators.CompareString(builder.Object, objectName, false) == 0) {
                    ret.Add(builder);
                }
            }
            return ret.ToArray();
        }

        public GraphicsAnimationBuilder GetAnimationBuilderByIndex(string objectName, int index)
        {
            GraphicsAnimationBuilder[] builders = GetAnimationBuildersForObject(objectName);
            // Null when the object has no builder at that slot.
            if (builders != null && builders.Length > index) {
                return builders[index];
            }
            return null;
        }

        public void Build(GraphicsTimeline t)
        {
            GraphicsEventType type = Type;

            GraphicsPropertiesList props = Animations;
            int lastIndex = props.Count - 1;
            for (int i = 0; i <= lastIndex; i++) {
                GraphicsAnimationBuilder anim = (GraphicsAnimationBuilder)props[i];
                // Every builder gets the storyboard's Type, in list order.
                anim.Build(t, type);
            }
        }

        public void CopyTo(GraphicsStoryboard dst, bool reverse)
        {
            // Replaces the destination list. Each builder is cloned and gets the same Reverse
            // value.
            dst.Animations.Clear();
            GraphicsPropertiesList list = this.Animations;
            for (int i = 0; i <= list.Count - 1; i++)
            {
                GraphicsAnimationBuilder copy = (GraphicsAnimationBuilder)((GraphicsAnimationBuilder)list[i]).Clone();
                copy.Reverse = reverse;
                dst.Animations.Add(copy);
            }
        }
    }
}
