/*
 * Checks the order in which WELRORIOPostProcessManager calls its processors, with
 * RecordingProcessor logging each call. Processors run only after preferences are applied at a
 * level other than Off. Each frame then begins them in add order, passing their position as the
 * usage index, and ends them in reverse order, so the calls nest.
 */
using System.Collections.Generic;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;

namespace AlreLin.SBPostProcessors.Tests
{
    public class PostProcessManagerTests
    {
        private class RecordingProcessor : IPostProcessor
        {
            private readonly string name;
            private readonly List<string> log;

            public RecordingProcessor(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public bool BeginFrameRendering(ISceneState scenestate, int usageIndex)
            {
                // The usage index is appended to the name, so the log shows each processor's
                // position in the chain.
                log.Add("begin " + name + usageIndex);
                return true;
            }

            public void EndFrameRendering()
            {
                log.Add("end " + name);
            }

            public void Unload()
            {
                log.Add("unload " + name);
            }

            public void ApplyPreferences(ISystemPreferences preferences)
            {
            }
        }

        [Fact]
        public void EntityInstallsManagerThatNestsItsProcessors()
        {
            Gpu.Run(device =>
            {
                ExampleScene scene = Gpu.Scene(device, true);
                WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
                WELRORIOPostProcessManager manager = Assert.IsType<WELRORIOPostProcessManager>(scene.Scene.PostProcessManager);
                List<string> log = new List<string>();
                RecordingProcessor first = new RecordingProcessor("a", log);
                manager.AddPostProcessor(first);
                manager.AddPostProcessor(new RecordingProcessor("b", log));

                scene.RenderFrame(Matrix.Identity);
                // Nothing runs before preferences are applied.
                Assert.Empty(log);

                scene.ApplyPreferences(DetailPreference.High);
                scene.RenderFrame(Matrix.Identity);
                scene.RenderFrame(Matrix.Identity);
                // Each processor is unloaded once, before the first frame, and not again on later
                // frames.
                Assert.Equal(new[] { "unload a", "unload b", "begin a0", "begin b1", "end b", "end a", "begin a0", "begin b1", "end b", "end a" }, log);

                log.Clear();
                scene.ApplyPreferences(DetailPreference.Off);
                scene.RenderFrame(Matrix.Identity);
                Assert.Empty(log);

                manager.RemovePostProcessor(first);
                scene.ApplyPreferences(DetailPreference.High);
                scene.RenderFrame(Matrix.Identity);
                // Once a is removed, b moves to position 0 and its usage index follows.
                Assert.Equal(new[] { "unload b", "begin b0", "end b" }, log);

                log.Clear();
                manager.Unload();
                scene.RenderFrame(Matrix.Identity);
                // Unload unloads b, and the next frame runs nothing, so b no longer takes part.
                Assert.Equal(new[] { "unload b" }, log);

                // A depth processor inserted into the empty manager goes first.
                log.Clear();
                manager.InsertInternalProcessor(new DepthPostProcessor(entity.ShaderContent.Load<Effect>("DepthXbox")));
                manager.AddPostProcessor(new RecordingProcessor("c", log));
                scene.RenderFrame(Matrix.Identity);
                // The inserted depth processor takes position 0, so c gets usage index 1.
                Assert.Equal(new[] { "unload c", "begin c1", "end c" }, log);
            });
        }
    }
}
