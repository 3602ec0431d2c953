using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using AlreLin.SBPostProcessors.Example;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlreLin.SBPostProcessors.Tests
{
    /// <summary>
    /// Runs test bodies on the one thread that owns MonoGame's graphics device (a 160x120 window,
    /// with XNA's Direct3D 9 pixel centres, as the example host has them).
    /// </summary>
    internal static class Gpu
    {
        private static readonly BlockingCollection<Action<GraphicsDevice>> Work = Start();

        /// <summary>
        /// Starts the device's thread; it touches no static of this class, which is still initializing.
        /// </summary>
        private static BlockingCollection<Action<GraphicsDevice>> Start()
        {
            BlockingCollection<Action<GraphicsDevice>> work = new BlockingCollection<Action<GraphicsDevice>>();
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                Game game = new Game();
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(game) { PreferredBackBufferWidth = 160, PreferredBackBufferHeight = 120, PreferHalfPixelOffset = true };
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                new SunBurnCoreSystem(game.Services);
                ready.Set();
                foreach (Action<GraphicsDevice> action in work.GetConsumingEnumerable())
                    action(graphics.GraphicsDevice);
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            return work;
        }

        public static void Run(Action<GraphicsDevice> test)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Work.Add(device =>
                {
                    try
                    {
                        test(device);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// A new scene, made active, with a near box left of centre and a far box right of it.
        /// </summary>
        public static ExampleScene Scene(GraphicsDevice device, bool deferred)
        {
            WELRORIOPostProcessorsEntity.DepthMap = null;
            WELRORIOPostProcessorsEntity.UserGeneratedDepthMap = null;
            ExampleScene scene = new ExampleScene(device, deferred);
            scene.AddBox(new Vector3(-1.2f, 0, -5), 2, Color.Red);
            scene.AddBox(new Vector3(6, 0, -30), 12, Color.White);
            return scene;
        }

        public static Color[] BackBuffer(GraphicsDevice device)
        {
            Color[] pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(pixels);
            return pixels;
        }

        /// <summary>
        /// The frame as the scene draws it with post-processing off.
        /// </summary>
        public static Color[] Drawn(GraphicsDevice device, ExampleScene scene, Matrix view)
        {
            scene.ApplyPreferences(DetailPreference.Off);
            scene.RenderFrame(view);
            scene.ApplyPreferences(DetailPreference.High);
            return BackBuffer(device);
        }

        /// <summary>
        /// How many pixels of a frame differ from another by more than a small tolerance (linear
        /// sampling a hundredth of a pixel off, as the half-pixel offsets leave it).
        /// </summary>
        public static int Differences(Color[] frame, Color[] other)
        {
            return frame.Zip(other, (a, b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) > 24).Count(differs => differs);
        }
    }
}
