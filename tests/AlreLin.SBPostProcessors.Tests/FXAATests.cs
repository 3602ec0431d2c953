/*
 * Tests the FXAA component. It must soften aliased diagonal edges only while it is enabled and
 * attached. Its processor must clamp the settings taken from the component on each rendered frame,
 * except ConsoleEdgeThreshold.
 */
using System.Linq;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class FXAATests
    {
        [Fact]
        public void SmoothsDiagonalEdgesOnlyWhenEnabled()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
                FXAAComponent component = new FXAAComponent();
                entity.Components.Add(component);
                // A 0.4-radian roll makes the box edges diagonal, so they alias in the drawn
                // frame.
                Matrix view = Matrix.CreateRotationZ(0.4f);
                Color[] drawn = Gpu.Drawn(device, scene, view);

                // A new FXAAComponent starts disabled, so this frame passes through unchanged.
                scene.RenderFrame(view);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                component.Enabled = true;
                scene.RenderFrame(view);
                Color[] frame = Gpu.BackBuffer(device);
                Assert.Equal(0, drawn.Count(pixel => pixel.R > 40 && pixel.R < 215));
                // The drawn frame has no red values strictly between 40 and 215. After FXAA, more
                // than 20 pixels with zero green have such values: the blend along the red edges.
                // The box interior (row 60, column 45) and the corner pixel must stay as drawn.
                Assert.True(frame.Count(pixel => pixel.G == 0 && pixel.R > 40 && pixel.R < 215) > 20);
                Assert.Equal(drawn[60 * 160 + 45], frame[60 * 160 + 45]);
                Assert.Equal(drawn[5 * 160 + 5], frame[5 * 160 + 5]);

                entity.Components.Remove(component);
                scene.RenderFrame(view);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));
            });
        }

        [Fact]
        public void ProcessorClampsSettingsButConsoleEdgeThreshold()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                FXAAComponent component = new FXAAComponent { N = 0.9f, SubPixelAliasingRemoval = -1, EdgeTheshold = 1, ConsoleEdgeSharpness = 1, ConsoleEdgeThreshold = 5 };
                scene.AddPostProcessors().Components.Add(component);
                FXAAPostProcessor processor = component.FXAAPostProcessor;

                scene.RenderFrame(Matrix.Identity);
                // This check and the next one give the clamped ranges: N 0.33 to 0.5,
                // SubPixelAliasingRemoval 0 to 1, EdgeTheshold 0.063 to 0.333,
                // ConsoleEdgeSharpness 2 to 8. ConsoleEdgeThreshold 5 passes unchanged, and the
                // floats are compared exactly.
                Assert.Equal(new[] { 0.5f, 0, 0.333f, 2, 5 }, new[] { processor.N, processor.SubPixelAliasingRemoval, processor.EdgeTheshold, processor.ConsoleEdgeSharpness, processor.ConsoleEdgeThreshold });

                component.N = 0.1f;
                component.SubPixelAliasingRemoval = 2;
                component.EdgeTheshold = 0;
                component.ConsoleEdgeSharpness = 10;
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(new[] { 0.33f, 1, 0.063f, 8 }, new[] { processor.N, processor.SubPixelAliasingRemoval, processor.EdgeTheshold, processor.ConsoleEdgeSharpness });
            });
        }
    }
}
