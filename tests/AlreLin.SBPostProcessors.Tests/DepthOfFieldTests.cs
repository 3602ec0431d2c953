/*
 * Tests the depth-of-field effect three ways: added as a component in a forward scene, reading the
 * deferred renderer's linear-depth buffer, and built through its public constructor with a
 * ContentManager supplied by the caller. Each test captures the scene as drawn with Gpu.Drawn,
 * renders through the effect and compares back-buffer pixels. AddDepthOfField supplies the shared
 * focus setup and AssertBlursFarBoxOnly the shared edge check.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class DepthOfFieldTests
    {
        /// <summary>
        /// Serves the embedded DepthOfFieldXbox effect under the name "DepthOfField".
        /// </summary>
        private class DepthOfFieldContent : ContentManager
        {
            public DepthOfFieldContent(IServiceProvider services)
                : base(services)
            {
            }

            /// <summary>
            /// Appends "Xbox" to the asset name, so "DepthOfField" reads the DepthOfFieldXbox
            /// resource. A name with no such resource gives null from GetObject, and the
            /// MemoryStream constructor then throws.
            /// </summary>
            protected override Stream OpenStream(string assetName)
            {
                ResourceManager resources = new ResourceManager("AlreLin.SBPostProcessors.ShaderResourceXbox", typeof(DepthOfFieldPostEffect).Assembly);
                return new MemoryStream((byte[])resources.GetObject(assetName + "Xbox"));
            }
        }

        /// <summary>
        /// Focus on 3 to 7 units from the camera: the near box is in focus, the far one is not.
        /// </summary>
        private static DepthOfFieldComponent AddDepthOfField(ExampleScene scene)
        {
            DepthOfFieldComponent component = new DepthOfFieldComponent { FocalDistance = 5, FocalWidth = 4, FarPlane = 0 };
            scene.AddPostProcessors().Components.Add(component);
            return component;
        }

        /// <summary>
        /// On the middle row, the near box's right edge is as drawn and the far box's left edge is not.
        /// </summary>
        private static void AssertBlursFarBoxOnly(Color[] frame, Color[] drawn)
        {
            int nearEdge = Array.FindLastIndex(drawn, 60 * 160, 160, pixel => pixel == Color.Red);
            // Row 60 of the 160-pixel-wide frame starts at index 9600; this finds the first white
            // pixel on that row.
            int farEdge = Array.FindIndex(drawn, 60 * 160, 160, pixel => pixel == Color.White);
            Assert.Equal(drawn[nearEdge], frame[nearEdge]);
            // The pixel just right of the far box's left edge must change, which shows that
            // out-of-focus pixels are blurred.
            Assert.NotEqual(drawn[farEdge + 1], frame[farEdge + 1]);
        }

        [Fact]
        public void BlursOutsideFocusOnlyAndCopiesWhenDisabled()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                DepthOfFieldComponent component = AddDepthOfField(scene);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);

                scene.RenderFrame(Matrix.Identity);
                scene.RenderFrame(Matrix.Identity);
                AssertBlursFarBoxOnly(Gpu.BackBuffer(device), drawn);

                // Once disabled, the effect must copy the frame unchanged, with zero differing
                // pixels.
                component.Enabled = false;
                scene.RenderFrame(Matrix.Identity);
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                // The component accepts only the post-processors entity as its parent; adding it
                // to a plain SceneEntity fails with InvalidCastException.
                Assert.Throws<InvalidCastException>(() => new SceneEntity().Components.Add(new DepthOfFieldComponent()));
            });
        }

        [Fact]
        public void DeferredReadsLinearDepthFrameBuffer()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, true);
                AddDepthOfField(scene);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);

                scene.RenderFrame(Matrix.Identity);
                Assert.NotEqual(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                scene.BeginFrame(Matrix.Identity, new GameTime());
                // Written between BeginFrame and EndFrame so that this frame's effect reads it. A
                // depth of 0.05 everywhere lies in the range the forward depth test expects for
                // the near box, so every pixel is in focus and the output equals the drawn scene.
                scene.FrameBuffers.GetBuffer(FrameBufferType.LinearDepth, true).SetData(Enumerable.Repeat(0.05f, 160 * 120).ToArray());
                scene.EndFrame();
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));
            });
        }

        [Fact]
        public void PublicConstructorLoadsDepthOfFieldFromCallersContent()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, false);
                Color[] drawn = Gpu.Drawn(device, scene, Matrix.Identity);
                // Installs the plug-in's post-process manager before the effect is added to it.
                scene.AddPostProcessors();
                DepthOfFieldPostEffect effect = new DepthOfFieldPostEffect(new DepthOfFieldContent(SunBurnCoreSystem.Instance.Services), 0.1f, 100);
                scene.Scene.PostProcessManager.AddPostProcessor(effect);

                scene.ApplyPreferences(DetailPreference.High);
                scene.RenderFrame(Matrix.Identity);

                // A newly constructed effect leaves the frame unchanged until Enabled is set
                // below.
                Assert.Equal(0, Gpu.Differences(Gpu.BackBuffer(device), drawn));

                effect.Enabled = true;
                effect.FocalDistance = 5;
                effect.FocalWidth = 4;
                scene.RenderFrame(Matrix.Identity);
                AssertBlursFarBoxOnly(Gpu.BackBuffer(device), drawn);
            });
        }
    }
}
