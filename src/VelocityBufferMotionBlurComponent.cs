using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Serialization;



namespace AlreLin.SBPostProcessors
{
    // Serializable
    [Serializable]
    public class VelocityBufferMotionBlurComponent : BaseComponentAutoSerialization<ISceneEntity>
    {
        // Set the Effect
        private Effect motionBlur;

        // Our Effect manager
        public VelocityBufferMotionBlur VelocityBufferBlurPostProcessor;

        /// <summary>
        /// If VelocityBufferComponent is set to True, This will call the enable (If already enabled, Will just run with no permenant actions)
        /// </summary>
        [EditorProperty( true, ControlType = ControlType.CheckBox )]
        [SerializeMember]
        public bool Enabled
        {
            // Pushed to the post-processor on each update when it differs.
            get;
            set;
        }

        /// <summary>
        /// Setting the amount of samples to use in the Velocity Buffer Motion blur, Higher the setting the more demand on the gpu
        /// </summary>
        [EditorProperty( true, Description = "Number of blur samples to use.", 
            ToolTipText = "More samples result in better quality but sacrifice performance.", ControlType = ControlType.NumberPad )]
        [EditorNumberPadOptions( 0, 4, 14, 2 )]
        [SerializeMember]
        public int MotionBlurSamples
        {
            // Copied to MotionBlurSamplesToApply, which throws unless the value is even and from 6
            // to 24.
            get;
            set;
        }

        /// <summary>
        /// Set The Scale for the effect, the higher the level, the more intense the blur
        /// </summary>
        [EditorNumberPadOptions( 3, 0, 10, 0.1 )]
        [EditorProperty( true, Description = "Intensity of the Blur.", ControlType = ControlType.NumberPad )]
        [SerializeMember]
        public float BlurScale
        {
            // Passed as PixelBlurConst to the blur shader each frame.
            get;
            set;
        }

        /// <summary>
        /// The defaults of 8 samples and scale 1 both pass the post-processor's range check.
        /// </summary>
        public VelocityBufferMotionBlurComponent ( )
        {
            Enabled = true;
            MotionBlurSamples = 8;
            BlurScale = 1.0f;
        }

        /// <summary>
        /// Once the parent object initializes, load the effect and add the post processor to the scene
        /// </summary>
        public override void OnInitialize ( )
        {
            // The base is initialized before the effect is loaded, so the parent object must
            // already be set.
            base.OnInitialize();

            // Try the typecast, if we can't we throw a type mismatch because we need the texture content manager from the parent
            try
            {
                // The parent must be a WELRORIOPostProcessorsEntity whose ShaderContent is already
                // created, in Init or ManualInit.
                motionBlur = ( ( WELRORIOPostProcessorsEntity ) this.ParentObject ).ShaderContent.Load< Effect > (
                    "VelocityBufferMotionBlurXbox" );
            }
            catch ( Exception ex )
            {
                // Any failure, including a missing content asset, is rethrown as a cast error with
                // the cause as inner exception.
                throw new InvalidCastException ( "ParentObject must be of type WELRORIOPostProcessorEntity.", ex );
            }

            // Create a new post process and add it to the scene
            VelocityBufferBlurPostProcessor = new VelocityBufferMotionBlur( motionBlur);
            // Added through AddPostProcessor, so it goes to the end of the list and every
            // processor is unloaded before the next frame.
            SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor ( VelocityBufferBlurPostProcessor );
        }

        /// <summary>
        /// Remove this component from the sceneObject
        /// </summary>
        public override void OnRemovedFromParentObject ( )
        {
            base.OnRemovedFromParentObject();
            // Removal also triggers an unload of the remaining processors on the next frame.
            SceneInterface.ActiveSceneInterface.PostProcessManager.RemovePostProcessor ( VelocityBufferBlurPostProcessor );
        }

        /// <summary>
        /// Update variables in the VelocityBuffer PostProcessor if made here, call using the editor
        /// </summary>
        /// <param name="gametime"></param>
        public override void OnUpdate ( GameTime gametime )
        {
            // Settings are pushed on each update, and the samples setter throws if the editor
            // value is out of range.
            base.OnUpdate ( gametime );

            // If our Enabled is not the same as the VelocityBufferBlurPostProcessor.Enabled then set it..
            // This updates everytime we update!! So you can manipulate this in InGame, as long as you have a editor or soemthing that allows input
            if ( Enabled != VelocityBufferBlurPostProcessor.Enabled )
                VelocityBufferBlurPostProcessor.Enabled = Enabled;

            // Set Samples
            if ( MotionBlurSamples != VelocityBufferBlurPostProcessor.MotionBlurSamplesToApply )
                VelocityBufferBlurPostProcessor.MotionBlurSamplesToApply = MotionBlurSamples;

            // Exact float comparison; any change, however small, is forwarded.
            if ( BlurScale != VelocityBufferBlurPostProcessor.BlurScale )
                VelocityBufferBlurPostProcessor.BlurScale = BlurScale;
        }
    }
}
