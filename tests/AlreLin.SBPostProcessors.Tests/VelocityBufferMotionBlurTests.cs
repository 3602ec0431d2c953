/*
 * Tests the velocity-buffer motion blur. Only meshes that the processor tracks and that moved
 * between frames are smeared, and the smear lasts one frame past the move. A disabled or removed
 * component passes frames through. The sample-count setter rejects anything other than even values
 * from 6 to 24. The two Smears helpers drive three-frame and one-frame runs and compare each last
 * frame with the scene as drawn.
 */
using System;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class VelocityBufferMotionBlurTests
    {
        /// <summary>
        /// Three frames, the box still in the first two and moved by the given amount in the third;
        /// true when the last frame differs from the scene as drawn.
        /// </summary>
        private static bool Smears(GraphicsDevice device, ExampleScene scene, SceneObject box, Vector3 move)
        {
            Vector3 position = new Vector3(1, 1, -6);
            // Two frames at a fixed position bring the box's velocity to zero before the move, so
            // every run starts from rest.
            box.World = Matrix.CreateTranslation(position);
            scene.RenderFrame(Matrix.Identity);
            scene.RenderFrame(Matrix.Identity);
            // The box is moved before Smears(device, scene) captures its reference. The reference
            // therefore already shows the box in its new place, and any difference is the smear.
            box.World = Matrix.CreateTranslation(position + move);
            return Smears(device, scene);
        }

        /// <summary>
        /// True when the next frame differs from the scene as drawn.
        /// </summary>
        private static bool Smears(GraphicsDevice device, ExampleScene scene)
        {
            Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);
            scene.RenderFrame(Matrix.Identity);
            return Gpu.Differences(Gpu.BackBuffer(device), drawn) > 0;
        }

        [Fact]
        public void SmearsMovedMeshesOnly()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                // A second box, moved by the Smears helpers; it starts at the origin.
                SceneObject box = scene.AddBox(Vector3.Zero, 1, Color.Yellow);
                WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
                VelocityBufferMotionBlurComponent component = new VelocityBufferMotionBlurComponent();
                entity.Components.Add(component);
                VelocityBufferMotionBlur processor = component.VelocityBufferBlurPostProcessor;
                Vector3 move = new Vector3(0.4f, 0, 0);
                // Called after the component is added, since processors stay idle until
                // preferences are applied.
                scene.ApplyPreferences(DetailPreference.High);

                Assert.True(Smears(device, scene, box, move));
                // The frame after the move still blurs along the last frame's velocity.
                Assert.True(Smears(device, scene));
                // Two frames after the move the velocity is zero again, so the frame matches the
                // drawn scene.
                Assert.False(Smears(device, scene));
                Assert.False(Smears(device, scene, box, Vector3.Zero));

                // Once removed from the processor's tracked meshes, the box moves without smearing
                // until it is added back.
                processor.Remove(box);
                Assert.False(Smears(device, scene, box, move));
                processor.Add(box);
                Assert.True(Smears(device, scene, box, move));

                component.Enabled = false;
                Assert.False(Smears(device, scene, box, move));

                entity.Components.Remove(component);
                component.Enabled = true;
                Assert.False(Smears(device, scene, box, move));
            });
        }

        [Fact]
        public void SampleCountMustBeEvenFromSixToTwentyFour()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                VelocityBufferMotionBlurComponent component = new VelocityBufferMotionBlurComponent();
                scene.AddPostProcessors().Components.Add(component);
                VelocityBufferMotionBlur processor = component.VelocityBufferBlurPostProcessor;

                foreach (int rejected in new[] { 7, 4, 26 })
                    Assert.Throws<InvalidOperationException>(() => processor.MotionBlurSamplesToApply = rejected);
                processor.MotionBlurSamplesToApply = 24;
                Assert.Equal(24, processor.MotionBlurSamplesToApply);
            });
        }
    }
}
