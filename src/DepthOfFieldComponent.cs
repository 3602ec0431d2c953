/*
 * Exposes depth-of-field settings as serialized, editor-editable properties of a scene-entity
 * component and keeps a DepthOfFieldPostEffect in step with them. OnInitialize loads the
 * "DepthOfFieldXbox" effect through the parent entity's ShaderContent, wraps it in a new post
 * effect and registers that effect with the active scene's post-process manager. Removing the
 * component from its parent unregisters the same instance. Each update copies any property that
 * differs onto the post effect, so an editor change reaches rendering on the next update. OnUpdate
 * dereferences the post effect field, so it depends on OnInitialize having assigned it.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Serialization;

#pragma warning disable 1591   // ignore XML comments warning

namespace AlreLin.SBPostProcessors
{
    [Serializable]
    public class DepthOfFieldComponent : BaseComponentAutoSerialization<ISceneEntity>
    {
        /// <summary>
        /// Shader loaded from the parent entity's content; it is kept only to be handed to the post
        /// effect that OnInitialize builds.
        /// </summary>
        private Effect dofEffect;

        /// <summary>
        /// Null until OnInitialize assigns it, and OnUpdate reads it with no null check.
        /// </summary>
        public DepthOfFieldPostEffect DepthOfFieldPostEffect;


        [SerializeMember]
        [EditorProperty(Description = "Enable Effect")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The post effect appends this number to "CinematicDOFPS" to pick a technique (8 gives
        /// "CinematicDOFPS8"), so each value used must match a technique defined in the shader.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Number of Samples",
            ToolTipText = "The more samples taken the better the quality, but performance decreases")]
        [EditorNumberPadOptions(0, 8, 12, 2)]
        public int DOFSampleCount { get; set; }

        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Near Plane",
            ToolTipText = "The closest point to the camera affected by DOF\n" +
            "Usually set to 0.1")]
        [EditorNumberPadOptions(2, 0.01, 10000, 0.1)]
        public float NearPlane { get; set; }

        /// <summary>
        /// Any value not above zero, including zero or a negative number, makes the post effect
        /// send the scene environment's VisibleDistance as the far clip instead.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Far Plane",
            ToolTipText = "The farthest point from the camera affected by DOF\n" +
            "If set to zero, the Environment VisabilityDistance value will be used instead")]
        [EditorNumberPadOptions(2, 0, 10000, 0.1)]
        public float FarPlane { get; set; }

        /// <summary>
        /// The post effect halves this before sending it to the shader, so the default of 50
        /// arrives as 25.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Focal Width",
            ToolTipText = "The in-focus range around the Focal Distance\n" +
            "Anything outside is out of focus")]
        [EditorNumberPadOptions(2, 0.01, 10000, 0.1)]
        public float FocalWidth { get; set; }

        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Focal Distance",
            ToolTipText = "The distance from the camera to the focused area")]
        [EditorNumberPadOptions(2, 0.01, 10000, 0.1)]
        public float FocalDistance { get; set; }

        /// <summary>
        /// These defaults differ from the post effect's own initial focal values (250 and 300), so
        /// the first OnUpdate finds them unequal and overwrites the post effect's values.
        /// </summary>
        public DepthOfFieldComponent()
        {
            Enabled = true;
            DOFSampleCount = 8;
            NearPlane = 0.1f;
            FarPlane = 1000f;
            FocalWidth = 50f;
            FocalDistance = 100f;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            try
            {
                // Both the cast and the load sit inside the try block, so a missing shader asset
                // is also rethrown as InvalidCastException, with the real cause kept as the inner
                // exception.
                dofEffect = ((WELRORIOPostProcessorsEntity)ParentObject).ShaderContent.Load<Effect>("DepthOfFieldXbox");
            }
            catch(System.Exception ex)
            {
                throw new InvalidCastException("ParentObject must be of type WELRORIOPostProcessorsEntity!",ex);
            }

            DepthOfFieldPostEffect = new DepthOfFieldPostEffect(dofEffect);
            // Registration happens here, so only an initialized component has a processor in the
            // scene's post-process chain.
            SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor(DepthOfFieldPostEffect);
        }

        public override void OnRemovedFromParentObject()
        {
            base.OnRemovedFromParentObject();
            // Removes the instance created in OnInitialize, so that field must not be replaced in
            // between or the registered processor stays in the chain.
            SceneInterface.ActiveSceneInterface.PostProcessManager.RemovePostProcessor(DepthOfFieldPostEffect);
        }

        public override void OnUpdate(GameTime gametime)
        {

            base.OnUpdate(gametime);

            // Each property is written only when it differs, so after the first update nothing is
            // assigned until an editor or code change occurs.
            if (Enabled != DepthOfFieldPostEffect.Enabled)
            {
                DepthOfFieldPostEffect.Enabled = Enabled;
            }

            if (DOFSampleCount != DepthOfFieldPostEffect.DOFSampleCount)
            {
                // DOFSampleCount has an internal setter on the post effect, so this assignment
                // works only because both classes share an assembly.
                DepthOfFieldPostEffect.DOFSampleCount = DOFSampleCount;
            }

            if (NearPlane != DepthOfFieldPostEffect.NearPlane)
            {
                DepthOfFieldPostEffect.NearPlane = NearPlane;
            }

            if (FarPlane != DepthOfFieldPostEffect.FarPlane)
            {
               
                DepthOfFieldPostEffect.FarPlane = FarPlane;
            }

            if (FocalWidth != DepthOfFieldPostEffect.FocalWidth)
            {
                DepthOfFieldPostEffect.FocalWidth = FocalWidth;
            }

            if (FocalDistance != DepthOfFieldPostEffect.FocalDistance)
            {
              
                DepthOfFieldPostEffect.FocalDistance = FocalDistance;
            }


        }

    }
}
