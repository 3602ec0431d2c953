/*
 * Tests the depth-map side of the post-processors entity. In the forward path the entity renders
 * its own depth map while passing the frame through unchanged. A map supplied by the user replaces
 * it when generation is off, and ManualInit swaps in a new shader ContentManager.
 */
using System.Linq;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class DepthPostProcessorTests
    {
        [Fact]
        public void ForwardEntityFillsDepthMapAndPassesFrameThrough()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                scene.AddPostProcessors();
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);

                scene.RenderFrame(Matrix.Identity);

                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));
                float[] depth = new float[160 * 120];
                // The map holds one float per pixel of the 160×120 frame. Row 60, column 45 lies
                // on the near box and column 120 on the far one, so the near value must read
                // smaller than the far one.
                WELRORIOPostProcessorsEntity.DepthMap.GetData(depth);
                float near = depth[60 * 160 + 45], far = depth[60 * 160 + 120];
                Assert.InRange(near, 0.03f, 0.06f);
                Assert.InRange(far, 0.2f, 0.3f);

                // A box added after the first frame is drawn into the next frame's map.
                scene.AddBox(new Vector3(-3, 3, -10), 1, Color.Green);
                scene.RenderFrame(Matrix.Identity);
                WELRORIOPostProcessorsEntity.DepthMap.GetData(depth);
                Assert.InRange(depth[16 * 160 + 37], 0.08f, 0.12f);
            });
        }

        [Fact]
        public void UserDepthMapIsReadWhenGenerationIsOff()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                RenderTarget2D userMap = new RenderTarget2D(device, 160, 120, false, SurfaceFormat.Single, DepthFormat.None);
                userMap.SetData(Enumerable.Repeat(0.05f, 160 * 120).ToArray());
                // Both are static members set through the type; they are assigned before the
                // entity is added and are not tied to any one entity.
                WELRORIOPostProcessorsEntity.GenerateDepthMap = false;
                WELRORIOPostProcessorsEntity.UserGeneratedDepthMap = userMap;
                scene.AddPostProcessors().Components.Add(new DepthOfFieldComponent { FocalDistance = 5, FocalWidth = 4, FarPlane = 0 });
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);

                scene.RenderFrame(Matrix.Identity);
                scene.RenderFrame(Matrix.Identity);

                Assert.Same(userMap, WELRORIOPostProcessorsEntity.DepthMap);
                // With a uniform depth of 0.05 every pixel is in focus, so depth of field changes
                // nothing and the frame equals the drawn scene.
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));
            });
        }

        [Fact]
        public void ManualInitGivesShaderContentOfItsOwn()
        {
            Gpu.Run(device =>
            {
                WELRORIOPostProcessorsEntity entity = Gpu.Scene(device, true).AddPostProcessors();
                ResourceContentManager content = entity.ShaderContent;

                entity.ManualInit(SunBurnCoreSystem.Instance.Services);

                // ManualInit replaces ShaderContent with a new manager, which must still be able
                // to load the DepthXbox effect.
                Assert.NotSame(content, entity.ShaderContent);
                Assert.NotNull(entity.ShaderContent.Load<Effect>("DepthXbox"));
            });
        }
    }
}
