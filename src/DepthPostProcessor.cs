/*
 * Draws every mesh in the scene with a "Depth" technique into a single-float render target that is
 * shared through WELRORIOPostProcessorsEntity.DepthMap, then copies the incoming frame on
 * unchanged with a "Color" technique. When the entity's GenerateDepthMap flag is off, it publishes
 * the user-supplied map in place of its own and only copies the frame. The target is created once,
 * at the previous viewport's size, and reused. DepthOfFieldPostEffect reads DepthMap on its
 * non-deferred path.
 */
using System.Collections.Generic;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Effects;
using Microsoft.Xna.Framework;


namespace  AlreLin.SBPostProcessors 
{
    internal class DepthPostProcessor : BaseRenderTargetPostProcessor
    {
        /// <summary>
        /// Must define both a "Depth" technique and a "Color" technique. The fallback branch of
        /// RenderMesh also expects World, View, Projection and FarClip parameters.
        /// </summary>
        private Effect depthEffect;
        private RenderTarget2D depth;
        /// <summary>
        /// Reused across frames and cleared before each fill, so no new list is allocated per
        /// frame.
        /// </summary>
        private List<RenderableMesh> sceneMeshes = new List<RenderableMesh>();

        internal DepthPostProcessor(Effect effect)
        {
            depthEffect = effect;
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
            
            // The mesh list below is gathered anew each frame, so the map follows meshes added to
            // or removed from the scene.
            if (!WELRORIOPostProcessorsEntity.GenerateDepthMap)
            {
                // The user's own map stands in for the generated one, and the frame still passes
                // through.
                WELRORIOPostProcessorsEntity.DepthMap = WELRORIOPostProcessorsEntity.UserGeneratedDepthMap;
                CopyFrame();
                return;
            }

            // collect all meshes 
            sceneMeshes.Clear();
            // Fills the list with every renderable mesh the object manager holds at this moment.
            SceneInterface.ActiveSceneInterface.ObjectManager.FindFast(sceneMeshes);

            // Only a null map triggers creation, so the map keeps the viewport size it had on the
            // first generating frame. Assigning the user map in the other branch also means this
            // test can find it non-null.
            if (WELRORIOPostProcessorsEntity.DepthMap == null)
            {
                // Single gives one 32-bit float channel for depth, and the Depth24 buffer lets
                // nearer meshes hide farther ones while drawing.
                WELRORIOPostProcessorsEntity.DepthMap  = new RenderTarget2D(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, PreviousViewport.Height,
               false, SurfaceFormat.Single, DepthFormat.Depth24, 0, RenderTargetUsage.PlatformContents);
            }

            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(WELRORIOPostProcessorsEntity.DepthMap);
            // Clearing first means pixels that no mesh covers hold the clear value rather than
            // last frame's depth.
            GraphicsDeviceManager.GraphicsDevice.Clear(Color.Blue);

            // Set once here for all meshes, because RenderMesh draws with whatever technique is
            // current.
            depthEffect.CurrentTechnique = depthEffect.Techniques["Depth"];
            

            for (int i = 0; i < sceneMeshes.Count; i++)
            {
                RenderMesh(sceneMeshes[i], depthEffect, GraphicsDeviceManager.GraphicsDevice, SceneState);
            }

            // The previous target must be bound again before CopyFrame, or the frame copy would be
            // drawn into the depth map.
            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(PreviousRenderTarget);
            CopyFrame();
        }

        /// <summary>
        /// Copies the frame into the target that is set.
        /// </summary>
        private void CopyFrame()
        {
            // Samples ProcessorRenderTarget in slot 0 and draws it across the bound target, so
            // both branches end with the frame passed through.
            depthEffect.CurrentTechnique = depthEffect.Techniques["Color"];
            GraphicsDeviceManager.GraphicsDevice.Textures[0] = ProcessorRenderTarget;
            depthEffect.CurrentTechnique.Passes[0].Apply();
            FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, PreviousViewport.Height);
        }

        /// <summary>
        /// Point-clamps all eight samplers for every mesh. It then sets the matrices through
        /// IRenderableEffect or IEffectMatrices when the effect implements either, and otherwise
        /// through named parameters, and only that named path sends FarClip.
        /// </summary>
        private void RenderMesh(RenderableMesh mesh, Effect effect, GraphicsDevice graphics, ISceneState sceneState)
        {
            // set sampler states as expected
            for (int i = 0; i < 8; i++)
            {
                graphics.SamplerStates[i] = SamplerState.PointClamp;
            }

            if (effect is IRenderableEffect effectIRE)
            {
                effectIRE.World = mesh.World;
                effectIRE.View = sceneState.View;
                effectIRE.Projection = sceneState.Projection;

            }
            else if (effect is IEffectMatrices effectIM)
            {
                effectIM.World = mesh.World;
                effectIM.View = sceneState.View;
                effectIM.Projection = sceneState.Projection;

            }
            else
            {
                effect.Parameters["World"].SetValue(mesh.World);
                effect.Parameters["Projection"].SetValue(SceneState.Projection);
                effect.Parameters["View"].SetValue(SceneState.View);
                effect.Parameters["FarClip"].SetValue(SceneState.Environment.VisibleDistance);
            }

            // set vertex and index buffers
            graphics.Indices = mesh.IndexBuffer;
            graphics.SetVertexBuffer(mesh.VertexBuffer, mesh.VertexStreamOffset);

            // draw
            int passCount = effect.CurrentTechnique.Passes.Count;
            for (int i = 0; i < passCount; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Apply();

                // A mesh without an index buffer is drawn directly from ElementStart. An indexed
                // mesh adds VertexBase to each index.
                if (mesh.IndexBuffer == null)
                    GraphicsDeviceManager.GraphicsDevice.DrawPrimitives(mesh.PrimitiveType, mesh.ElementStart, mesh.PrimitiveCount);
                else
                    GraphicsDeviceManager.GraphicsDevice.DrawIndexedPrimitives(mesh.PrimitiveType, mesh.VertexBase, 0, mesh.VertexCount, mesh.ElementStart, mesh.PrimitiveCount);
            }
        }
    }
}
