/** DEPTH OF FIELD GAUSSIAN EFFECT 
 * 
 * Using a pixel shader calculate the blur of the pixel based on
 * the depth distance of each pixel from the camera.
 */

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
#endregion

namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// Depth of Field blur post processor
    /// </summary>
    public class DepthOfFieldPostEffect : BaseRenderTargetPostProcessor
    {
        /// <summary>
        /// Supplies the cinematic sample-count techniques and the "DisabledDOF" pass-through
        /// technique. Each constructor assigns it.
        /// </summary>
        private readonly Effect depthOfField;

        /// <summary>
        /// Captured from ProcessorRenderTarget at the start of each EndFrameRendering.
        /// SetupCinematicDOF divides by its size, so it must be set before that method runs.
        /// </summary>
        private RenderTarget2D sourceRender;

        /// <summary>
        /// Chosen again on every enabled frame in Process, from either the deferred renderer's
        /// linear depth buffer or the shared entity depth map.
        /// </summary>
        private RenderTarget2D depthRender;

        /// <summary>
        /// The internal constructor leaves this at 0 until a component assigns it. The public
        /// constructor starts it at 8.
        /// </summary>
        public int DOFSampleCount { get; internal set; }

        public float NearPlane;

        public float FarPlane;

        public float FocalDistance = 250f;

        public float FocalWidth = 300f;

        public bool Enabled { get; set; }

        /// <summary>
        /// Only the internal constructor assigns this. After the public constructor it is null, and
        /// Process then takes the non-deferred branch because the type test fails on null.
        /// </summary>
        private readonly IRenderManager renderManager;

        /// <summary>
        /// Enabled is not set here and so starts false, which means Process draws the pass-through
        /// technique until something enables it.
        /// </summary>
        public DepthOfFieldPostEffect(ContentManager content, float nearPlane, float farPlane)
        {
            depthOfField = content.Load<Effect>("DepthOfField");
            DOFSampleCount = 8;
            NearPlane = nearPlane;
            FarPlane = farPlane;
        }

        internal DepthOfFieldPostEffect(Effect effect)
        {
            depthOfField = effect;
            renderManager = SceneInterface.ActiveSceneInterface.RenderManager;
        }

        /// <summary>Not Used</summary>
        public override void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        public override void Unload()
        {
            base.Unload();
        }

        private void SetupCinematicDOF()
        {
            // Scales every tap offset. At 0.5, each offset is half its listed value in pixels.
            var filterSize = 0.5f;
            
            // Each of the twelve offsets is scaled by filterSize and divided by the source width
            // or height, which turns it into texture-coordinate units. For example, the first x at
            // width 1280 is -0.326212 × 0.5 / 1280 ≈ -0.000127, about 0.16 pixel to the left.
            var filterTaps = new Vector2[]
                                {
                                    new Vector2(-0.326212f * filterSize / sourceRender.Width, -0.40581f * filterSize / sourceRender.Height),
                                    new Vector2(-0.840144f * filterSize / sourceRender.Width, -0.07358f * filterSize / sourceRender.Height),
                                    new Vector2(-0.840144f * filterSize / sourceRender.Width, 0.457137f * filterSize / sourceRender.Height),
                                    new Vector2(-0.203345f * filterSize / sourceRender.Width, 0.620716f * filterSize / sourceRender.Height),
                                    new Vector2(0.96234f * filterSize / sourceRender.Width, -0.194983f * filterSize / sourceRender.Height),
                                    new Vector2(0.473434f * filterSize / sourceRender.Width, -0.480026f * filterSize / sourceRender.Height),
                                    new Vector2(0.519456f * filterSize / sourceRender.Width, 0.767022f * filterSize / sourceRender.Height),
                                    new Vector2(0.185461f * filterSize / sourceRender.Width, -0.893124f * filterSize / sourceRender.Height),
                                    new Vector2(0.507431f * filterSize / sourceRender.Width, 0.064425f * filterSize / sourceRender.Height),
                                    new Vector2(0.89642f * filterSize / sourceRender.Width, 0.412458f * filterSize / sourceRender.Height),
                                    new Vector2(-0.32194f * filterSize / sourceRender.Width, -0.932615f * filterSize / sourceRender.Height),
                                    new Vector2(-0.791559f * filterSize / sourceRender.Width, -0.59771f * filterSize / sourceRender.Height)
                                };

            depthOfField.Parameters["g_vFilterTaps"].SetValue(filterTaps);
            // Builds the technique name from the sample count. A count of 12 gives
            // "CinematicDOFPS12".
            var technique = string.Format("{0}{1}",
                                          "CinematicDOFPS",
                                          DOFSampleCount);
            // Resets the technique on every enabled frame, which undoes the "DisabledDOF"
            // selection made on any earlier disabled frame.
            depthOfField.CurrentTechnique = depthOfField.Techniques[technique];

            depthOfField.Parameters["g_fFocalDistance"].SetValue(FocalDistance);
            depthOfField.Parameters["g_fFocalWidth"].SetValue(FocalWidth*0.5f);
            // A far plane of zero or less falls back to the environment's visible distance, so the
            // shader never receives a non-positive far clip from this property.
            depthOfField.Parameters["g_fFarClip"].SetValue(FarPlane > 0 ? FarPlane : SceneState.Environment.VisibleDistance);

        }

        public override void EndFrameRendering()
        {
            // ProcessorRenderTarget is read before the base call, and that value is what Process
            // later samples as the colour source.
            sourceRender = ProcessorRenderTarget;

            base.EndFrameRendering();

            Process();
        }

        private void Process()
        {
           
            if (Enabled)
            {
                // The deferred renderer already provides a linear depth buffer. Other renderers
                // use the map that DepthPostProcessor (or the user's own map) publishes on the
                // entity.
                if (renderManager is SynapseGaming.LightingSystem.Rendering.Deferred.DeferredRenderManager)
                {
                    depthRender = SceneState.FrameBuffers.GetBuffer(FrameBufferType.LinearDepth, true);
                }
                else
                {
                    depthRender = WELRORIOPostProcessorsEntity.DepthMap;
                }

                // Must follow the assignment of sourceRender, because the tap offsets divide by
                // its width and height.
                SetupCinematicDOF();

                // setup render output
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(PreviousRenderTarget);
                // Slot 0 holds colour and slot 1 holds depth. Point-clamp sampling reads exact
                // texels without filtering between neighbouring depths.
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = sourceRender;
                GraphicsDeviceManager.GraphicsDevice.Textures[1] = depthRender;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;

                // send previous frame to pixel shader
                depthOfField.CurrentTechnique.Passes[0].Apply();
                // Draws over the whole previous viewport, writing the blurred frame into the
                // target that was active before this processor.
                FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, PreviousViewport.Height);
            }
            // if it is disabled just pass the frame through
            else
            {

                // Even when disabled, the frame still has to be copied into PreviousRenderTarget,
                // or the next stage would receive nothing from this processor.
                depthOfField.CurrentTechnique = depthOfField.Techniques["DisabledDOF"];
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(PreviousRenderTarget);
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = sourceRender;
                depthOfField.CurrentTechnique.Passes[0].Apply();

                FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, PreviousViewport.Height);
            }

        }
    }
}
