// Stand-in for the SunBurn engine: components, effect interfaces, and the editor and serialization
// attributes, with only the members that the plug-in calls.
using System;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Components
{
    /// <summary>
    /// A component attached to an entity through its Components collection.
    /// </summary>
    public abstract class BaseComponent
    {
        internal abstract void SetParent(ISceneEntity parent);

        public virtual void OnInitialize()
        {
        }

        public virtual void OnRemovedFromParentObject()
        {
        }

        public virtual void OnUpdate(GameTime gameTime)
        {
        }
    }

    public abstract class BaseComponentAutoSerialization<T> : BaseComponent where T : class, ISceneEntity
    {
        public T ParentObject { get; private set; }

        internal override void SetParent(ISceneEntity parent)
        {
            ParentObject = (T)parent;
        }
    }
}

namespace SynapseGaming.LightingSystem.Effects
{
    public interface IRenderableEffect
    {
        Matrix World { get; set; }
        Matrix View { get; set; }
        Matrix Projection { get; set; }
    }
}

namespace SynapseGaming.LightingSystem.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SerializeMemberAttribute : Attribute
    {
    }
}

namespace SynapseGaming.LightingSystem.Editor
{
    public enum ControlType
    {
        Default,
        NumberPad,
        Checkbox,
        CheckBox,
        Slider
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EditorCreatedObjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorPropertyAttribute : Attribute
    {
        public EditorPropertyAttribute()
        {
        }

        public EditorPropertyAttribute(bool visible)
        {
        }

        public string Description { get; set; }
        public string ToolTipText { get; set; }
        public ControlType ControlType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EditorNumberPadOptionsAttribute : Attribute
    {
        public EditorNumberPadOptionsAttribute(int decimals, double min, double max, double step)
        {
        }
    }
}
