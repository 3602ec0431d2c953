using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Rendering;
using System;
using SynapseGaming.LightingSystem.Core;

namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// <para>
    /// Blurs the render target of the Main scene.
    /// </para>
    /// <para>Shader technique availible:
    /// RadialBlur - radial technique
    /// NoBlur - no blur technique
    /// </para>
    /// </summary>
    public class RadialBlurPostProcessor : BaseRenderTargetPostProcessor
    {
        #region Public Members

        /// <summary>
        /// A float value representing the Blur Scale value as set
        /// in the ParticleComponent's BlurScale property.
        /// </summary>
        public float BlurScale { get; set; }

        /// <summary>
        /// Allows client code to enable or disable Radial Blur when it requires toggling without
        /// destroying and recreating the processor. Currently (until further profiling is done) 
        /// this is very light weight so when disabled actually lose performance. It is ideal that 
        /// when toggling Radial Blur that the post processor is destroyed.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Integer value of how many blurred frames should be stacked to create the effect.
        /// </summary>
        public int RadialBlurSamplesToApply
        {                            
            // Always an even value from 2 to 12, because the setter silently drops anything else.
            get
            {
                return samplesToApply;
            }

            set
            {
                // An invalid value such as 7 or 14 is ignored and the previous count stays in
                // place; no exception is thrown.
                if (value %2 == 0)
                {
                    if (value >= 2 && value <= 12)
                    {
                        samplesToApply = value;
                    }
                }
            }
        }

        #endregion Public Members

        #region Private Members

        // the effect to use when blurring...
        /// <summary>
        /// The effect to be used when Blurring the frames.
        /// </summary>
        private readonly Effect radialBlurEffect;

        /// <summary>
        /// int value of the render target height dimension...
        /// </summary>
        private readonly int height; 

        // current dimensions of the window drawn to
        /// <summary>
        /// Represents the current dimensions of the window drawn to as a vector
        /// </summary>
        private Vector2 dim;


        /// <summary>
        /// int value of the render target width dimension...
        /// </summary>
        private readonly int width;

        /// <summary>
        /// Private member used for defining the number 
        /// of samples to apply.
        /// </summary>
        private int samplesToApply;
        #endregion Private Members

        #region Constructors
        /// <summary>
        /// Sets the dimension of the screen, loads the shaders. Un-optimized. It creates a seperate instance of the shader. Ideal
        /// When you're using a single processor.
        /// </summary>
        /// <param name="service"></param>
        public RadialBlurPostProcessor(IServiceProvider service)
        {
            // Size is read from the viewport at construction. width and height are readonly, so
            // they never follow a later resize.
            height = GraphicsDeviceManager.GraphicsDevice.Viewport.Height;
            width = GraphicsDeviceManager.GraphicsDevice.Viewport.Width;
            dim = new Vector2(width, height);
            // This overload loads its own effect copy from the embedded resource through the given
            // service provider.
            radialBlurEffect = new ResourceContentManager(service, ShaderResourceXbox.ResourceManager).Load<Effect>("RadialBlurXbox");
            // The initial count, 8, is within the setter's valid set.
            samplesToApply = 8;
        }

        /// <summary>
        /// Sets the dimensions of the screen, and creates a post processor instance of the radial blur
        /// component that can be used to draw radial blur. This is more efficient than using multiple processors
        /// as they all share the same loaded instance of the shader for their respective draw commands.
        /// </summary>
        /// <param name="effect"></param>
        internal RadialBlurPostProcessor(Effect effect)
        {
            // The viewport size is captured once; later resizes update only dim.
            height = GraphicsDeviceManager.GraphicsDevice.Viewport.Height;
            width = GraphicsDeviceManager.GraphicsDevice.Viewport.Width;
            dim = new Vector2(width, height);
            // The shared effect is used as given, with no copy.
            radialBlurEffect = effect;
            samplesToApply = 8;
        }

        #endregion Constructors

        #region Protected Members

        /// <summary>
        /// This processor is not configured for use with XBox.
        /// </summary>
        /// <param name="preferences"></param>
        public override void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        /// <summary>
        /// Destroys references.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
        }

        /// <summary>
        /// Renders processed image.
        /// </summary>
        public override void EndFrameRendering()
        {
            // The base call runs before Process, which reads ProcessorRenderTarget and
            // PreviousViewport.
            base.EndFrameRendering();

            Process();
        }

        #endregion Protected Members

        #region Private Members

        /// <summary>
        /// Blurs outward from the screen center by BlurScale. With a BlurScale of 0 it copies the
        /// frame through unchanged.
        /// </summary>
        private void Process()
        {

            // If the viewports dimension changed (i.e. resolution) then re-set the dimensions.
            if (dim.X != PreviousViewport.Width || dim.Y != PreviousViewport.Height)
            {
                dim.X = PreviousViewport.Width;
                dim.Y = PreviousViewport.Height;
            }

            // Sets the current frame to be the previous rendered frame.
            Texture2D pre = ProcessorRenderTarget;

            // Set the shader framework values.
            GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            // Opaque blend with no depth test and no culling, so the full-screen quad always
            // covers every pixel.
            GraphicsDeviceManager.GraphicsDevice.BlendState = BlendState.Opaque;

            GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDeviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // If BlurScale is anything other than 0, apply the specified radial effect.
            if (BlurScale != 0.0f)
            {
                // Set the technique to the desired radial blur technique.
                radialBlurEffect.CurrentTechnique = radialBlurEffect.Techniques["RadialBlurX" + RadialBlurSamplesToApply];
                // Set the BlurScale to be the passed in argument (Enabled == true) || 0 in value. 
                radialBlurEffect.Parameters["radialBlurScaleFactor"].SetValue(Enabled ? BlurScale : 0.0f);
                // dim tracks the current viewport for the shader, as does the quad below.
                radialBlurEffect.Parameters["windowSize"].SetValue(dim);
            }
            else
            {
                // When 0 do no further processing.
                radialBlurEffect.CurrentTechnique = radialBlurEffect.Techniques["NoBlur"];
            }
            // The captured frame is bound on both paths, because NoBlur still copies it.
            GraphicsDeviceManager.GraphicsDevice.Textures[0] = pre;

            // Apply the current effect pass.
            radialBlurEffect.CurrentTechnique.Passes[0].Apply();
            // Draw the radial blur to the Render Target.
            FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, PreviousViewport.Height);
        }

        #endregion Private Members
    }
}
