using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Serialization;
using Microsoft.Xna.Framework;

namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// The Motion Blur effect is represented in this Component.
    /// NOTE: No guard clauses are used to ensure one instance per scene as
    /// we support one instance for all base particles.
    /// </summary>
    [Serializable]
    public class MotionBlurNvComponent : BaseComponentAutoSerialization<ISceneEntity>
    {
        #region Public Members

        /// <summary>
        /// Is the motion blur effect enabled?
        /// </summary>
        [EditorProperty(ControlType= ControlType.CheckBox)]
        [SerializeMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Sets the number of samples the engine will perform when blur
        /// is applied.
        /// </summary>
        [EditorProperty(ControlType = ControlType.Slider, Description = "Number of blur samples to use.", ToolTipText = "More samples result in better quality but sacrifice performance.")]
        [EditorNumberPadOptions(decimals: 0, max: 14, min: 4, step: 2)]
        [SerializeMember]
        public int MotionBlurSamples { get; set; }


        /// <summary>
        /// Sets the intensity of the blur effect. Specified values will be represented
        /// as a percentage (in decimal form).
        /// </summary>
        [EditorProperty(ControlType = ControlType.Slider, Description = "Intensity of the Blur.")]
        [EditorNumberPadOptions(decimals: 3, max: 10, min: -1, step: .1)]
        [SerializeMember]
        public float Intensity { get; set; }



        /// <summary>
        /// Private member to ensure loading shaders only occur once.
        /// Loading is done on component initialization and disposed on 
        /// component de-initialization.
        /// </summary>
        private Effect motionBlur;

        /// <summary>
        /// The main post processor for this component.
        /// </summary>
        public MotionBlurNvPostEffect MotionBlurPostProcessor;

        #endregion Public members

        /// <summary>
        /// Constructs a new instance of MotionBlurNvComponent.
        /// </summary>
        public MotionBlurNvComponent()
        {
            // Defaults for a newly added component; a loaded scene overwrites them with the
            // serialized values. Eight samples is inside the editor range of 4 to 14.
            Enabled = true;
            MotionBlurSamples = 8;
            Intensity = 0f;
        }

        #region Protected Members

        /// <summary>
        /// When initialized the component creates a single instance of a 
        /// post processor effect class.
        /// </summary>
        public override void OnInitialize()
        {
            // Base initialization runs first, so ParentObject is set before the cast below.
            base.OnInitialize();

            // The cast fails when the parent is not a WELRORIOPostProcessorsEntity, and any error
            // from the content load is caught here as well. Either way it is rethrown as
            // InvalidCastException, with the real cause kept as the inner exception.
            try
            {
                motionBlur = ((WELRORIOPostProcessorsEntity)ParentObject).ShaderContent.Load<Effect>("CameraMotionBlurXbox");
            }
            catch (Exception ex)
            {
                throw new InvalidCastException("ParentObject must be of type WELRORIOPostProcessorEntity.", ex);
            }

            // The processor is created only after the effect has loaded. It does not load the
            // effect itself; it holds this shared reference.
            MotionBlurPostProcessor = new MotionBlurNvPostEffect(motionBlur);
            // The processor is registered with whatever scene is active at initialization. Removal
            // later goes through the active scene at that moment, so the same scene should still
            // be active then.
            SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor(MotionBlurPostProcessor);
         
        }

        /// <summary>
        /// When removed from scene it will be removed from PostProcessors.
        /// </summary>
        public override void OnRemovedFromParentObject()
        {
            base.OnRemovedFromParentObject();

            // Removing unregisters the processor so it stops drawing. The Effect field is kept
            // here and is not disposed.
            SceneInterface.ActiveSceneInterface.PostProcessManager.RemovePostProcessor(MotionBlurPostProcessor);
        }


    
        /// <summary>
        /// Provides a synchronization point with the render engine for
        /// updating the post processor.
        /// </summary>
        /// <param name="gametime"></param>
        public override void OnUpdate(GameTime gametime)
        {
            base.OnUpdate(gametime);

            // Each setting is copied only when it differs from the processor. This keeps the
            // editor's values and the processor's values in step once per update.
            if (Enabled != MotionBlurPostProcessor.Enabled)
            {
                MotionBlurPostProcessor.Enabled = Enabled;
            }
            // The processor turns this value straight into a technique name, "CameraMotionBlur"
            // followed by the number. A value with no matching technique fails at render time
            // rather than here.
            if (MotionBlurSamples != MotionBlurPostProcessor.MotionBlurSamplesToApply)
            {
                MotionBlurPostProcessor.MotionBlurSamplesToApply = MotionBlurSamples;
            }
            if (Intensity != MotionBlurPostProcessor.Intensity)
            {
                MotionBlurPostProcessor.Intensity = Intensity;
            }
        }

        #endregion Protected Members
    }
}
