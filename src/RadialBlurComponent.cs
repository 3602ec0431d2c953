using System;
using System.ComponentModel;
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
    /// The Radial Blur effect is represented in this Component.
    /// NOTE: No guard clauses are used to ensure one instance per scene as
    /// we support one instance for all base particles.
    /// </summary>
    [Serializable]
    public class RadialBlurComponent : BaseComponentAutoSerialization<ISceneEntity>
    {
        #region Private Members

        /// <summary>
        /// Private member to ensure loading shaders only occur once.
        /// Loading is done on component initialization and disposed on 
        /// component de-initialization.
        /// </summary>
        private Effect radialBlur;

        #endregion Private members

        #region Public Members

        /// <summary>
        /// The main post processor for this component.
        /// </summary>
        public RadialBlurPostProcessor RadialBlurProcessor;

        /// <summary>
        /// Control for setting the blur scale factor of the Radial Blur
        /// effect.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.Slider)]
        [EditorNumberPadOptions(decimals: 4, max: 10, min: -10, step: .001)]
        public float BlurScale { get; set; }

        /// <summary>
        /// Tells whether the processor should be active or not.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.CheckBox)]
        public bool Enabled { get; set; }

        /// <summary>
        /// Control for setting the size of the radial blur in pixels that will 
        /// be applied to the scene instance.
        /// </summary>
        [EditorProperty(ControlType = ControlType.Slider, Description = "Number of Samples to use during Blurring", 
            ToolTipText = "More samples result in better quality but sacrifice performance")]
        [EditorNumberPadOptions(decimals: 0, max: 12, min: 2, step:2)]
        [SerializeMember]
        public int RadialBlurSamplesToApply { get; set; }

        #endregion Public members

        /// <summary>
        /// Constructs a new instance of RadialBlurComponent.
        /// </summary>
        public RadialBlurComponent()
        {
            // Default of eight samples; the processor accepts only even values from 2 to 12.
            // BlurScale starts at 0, which makes the processor pick the no-blur technique.
            Enabled = true;
            RadialBlurSamplesToApply = 8;
        }
        #region Protected Members

        /// <summary>
        /// When initialized the component creates a single instance of a 
        /// post processor effect class.
        /// </summary>
        public override void OnInitialize()
        {
            // Base initialization runs first, so ParentObject is available for the cast.
            base.OnInitialize();

            // A failed cast and a failed shader load are both reported as InvalidCastException,
            // with the inner exception kept.
            try
            {
                radialBlur = ((WELRORIOPostProcessorsEntity)ParentObject).ShaderContent.Load<Effect>("RadialBlurXbox");
            }
            catch (Exception ex)
            {
                throw new InvalidCastException("ParentObject must be of type WELRORIOPostProcessorsEntity!", ex);
            }

            // One effect is loaded per component and passed in, so the processor does not load its
            // own copy.
            RadialBlurProcessor = new RadialBlurPostProcessor(radialBlur);

            // The processor is attached to the scene active at this moment.
            SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor(RadialBlurProcessor);
        }

        /// <summary>
        /// When removed from scene it will be removed from PostProcessors.
        /// </summary>
        public override void OnRemovedFromParentObject()
        {
            // Unregistering happens before base removal, while the component is still attached.
            SceneInterface.ActiveSceneInterface.PostProcessManager.RemovePostProcessor(RadialBlurProcessor);

            base.OnRemovedFromParentObject();
        }

        /// <summary>
        /// Provides a synchronization point with the render engine for
        /// updating the post processor.
        /// </summary>
        /// <param name="gametime"></param>
        public override void OnUpdate(GameTime gametime)
        {
            base.OnUpdate(gametime);

            // Equals on floats treats NaN as equal to NaN, where != would not. That stops a NaN
            // from being reassigned on every update.
            if(!this.BlurScale.Equals(RadialBlurProcessor.BlurScale))
            {
                RadialBlurProcessor.BlurScale = BlurScale;
            }
            if (Enabled != RadialBlurProcessor.Enabled)
            {
                RadialBlurProcessor.Enabled = Enabled;
            }
            // The processor ignores odd or out-of-range values. In that case the two values stay
            // different, and this assignment is retried every update with no effect.
            if (RadialBlurSamplesToApply != RadialBlurProcessor.RadialBlurSamplesToApply)
            {
                RadialBlurProcessor.RadialBlurSamplesToApply = RadialBlurSamplesToApply;
            }
        }

        #endregion Protected Members
    }
}
