/*
 * Final stage that copies the processed frame onto the back buffer. It reads
 * ProcessorRenderTarget, binds it to slot 0 with point-clamp sampling, opaque blending and no
 * depth test or culling, and draws a full-frame quad through the supplied effect's first pass at
 * the source texture's size.
 */
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
namespace AlreLin.SBPostProcessors 
{
    internal class FullScreenQuadProcessor : BaseRenderTargetPostProcessor
    {
        private readonly Effect fsqEffect;
  

        public FullScreenQuadProcessor(Effect fsEffect)
        {
            fsqEffect = fsEffect;
         
        }

        public override void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        public override void Unload()
        {
            base.Unload();
        }

        public override void EndFrameRendering()
        {
            base.EndFrameRendering();  

            // Read after the base call, whereas DepthOfFieldPostEffect reads it before that call.
            var render = ProcessorRenderTarget;

            // setup render states
            GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
            // Opaque blending with depth testing and culling off ensures the quad replaces every
            // back-buffer pixel regardless of the state earlier passes left.
            GraphicsDeviceManager.GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDeviceManager.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            
            GraphicsDeviceManager.GraphicsDevice.Textures[0] = render;

            // set to output to back buffer
            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);

            // send previous frame to pixel shader  
            fsqEffect.CurrentTechnique.Passes[0].Apply();

            // now render a fullscreen quad
            FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, render.Width, render.Height);
        }
    }
}
