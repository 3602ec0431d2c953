/*
 * Tests the radial blur. A scale of zero or a removed component passes frames through, and a
 * non-zero scale smears the image outward from the screen centre. Setting the sample count on the
 * processor keeps only even values from 2 to 12. The public constructor loads its own effect from
 * the services.
 */
using System;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class RadialBlurTests
    {
        [Fact]
        public void BlursOutwardOnlyWithNonZeroScale()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
                RadialBlurComponent component = new RadialBlurComponent();
                entity.Components.Add(component);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);
                // The first red pixel on row 60, which is the near box's left edge.
                int nearEdge = Array.FindIndex(drawn, 60 * 160, 160, pixel => pixel == Color.Red);

                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                component.BlurScale = 0.2f;
                scene.RenderFrame(Matrix.Identity);
                Color[] frame = Gpu.BackBuffer(device);
                // Two pixels left of that edge, outside the box, now carry red spread outward from
                // it. The centre pixel, column 80 of 160, stays as drawn.
                Assert.True(frame[nearEdge - 2].R > 40);
                Assert.Equal(drawn[60 * 160 + 80], frame[60 * 160 + 80]);

                entity.Components.Remove(component);
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));
            });
        }

        [Fact]
        public void KeepsOnlyEvenSampleCountsFromTwoToTwelve()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                RadialBlurComponent component = new RadialBlurComponent { RadialBlurSamplesToApply = 12 };
                scene.AddPostProcessors().Components.Add(component);
                RadialBlurPostProcessor processor = component.RadialBlurProcessor;

                // After one frame the processor holds the component's value of 12.
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(12, processor.RadialBlurSamplesToApply);
                foreach (int ignored in new[] { 7, 14, 0 })
                {
                    // 7 is odd, 14 is above 12 and 0 is below 2, so each is ignored without an
                    // exception and 12 remains.
                    processor.RadialBlurSamplesToApply = ignored;
                    Assert.Equal(12, processor.RadialBlurSamplesToApply);
                }
                processor.RadialBlurSamplesToApply = 2;
                Assert.Equal(2, processor.RadialBlurSamplesToApply);
            });
        }

        [Fact]
        public void PublicConstructorLoadsItsOwnEffect()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, true);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);
                scene.AddPostProcessors();
                // Built outside any component, so BlurScale and Enabled are set here. It is added
                // to the manager that AddPostProcessors installed and runs once preferences are
                // applied.
                RadialBlurPostProcessor processor = new RadialBlurPostProcessor(SunBurnCoreSystem.Instance.Services) { BlurScale = 0.2f, Enabled = true };
                scene.Scene.PostProcessManager.AddPostProcessor(processor);

                scene.ApplyPreferences(DetailPreference.High);
                scene.RenderFrame(Matrix.Identity);

                Assert.True(Gpu.Differences(Gpu.BackBuffer(device), drawn) > 100);
            });
        }
    }
}
