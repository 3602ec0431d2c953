/*
 * Checks MotionBlurNvComponent in forward and deferred scenes. A still camera must leave frames
 * unchanged, and a 0.05-radian turn between frames must blur more than 100 pixels. A disabled or
 * removed component must pass frames through.
 */
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class MotionBlurNvTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BlursOnlyFramesWhereTheCameraTurned(bool deferred)
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, deferred);
                WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
                MotionBlurNvComponent component = new MotionBlurNvComponent { Intensity = 1 };
                entity.Components.Add(component);
                Matrix turned = Matrix.CreateRotationY(0.05f);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);

                scene.RenderFrame(Matrix.Identity);
                // Two still frames in a row give no camera motion, so no pixel may change.
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                Color[] drawnTurned = Gpu.Drawn(device, scene, turned);
                scene.RenderFrame(turned);
                Assert.True(Gpu.Differences(Gpu.BackBuffer(device), drawnTurned) > 100);

                component.Enabled = false;
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                entity.Components.Remove(component);
                // Re-enabling a component after removing it does not reattach it, so even a turned
                // frame passes through.
                component.Enabled = true;
                scene.RenderFrame(turned);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawnTurned));
            });
        }
    }
}
