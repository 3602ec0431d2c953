/*
 * Starts a game that builds an ExampleScene of four boxes and attaches the post-processing
 * components chosen on the command line to one post-processors entity. It then animates one box
 * and the camera every frame so the blur effects have motion to work on. Initialize does all setup
 * once and ends with ApplyPreferences. Draw advances the shared time field and passes the new box
 * position and view to the scene.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace AlreLin.SBPostProcessors.Example
{
    /// <summary>
    /// Example host: renders a few boxes, one of them moving, through the post-processors named on
    /// the command line (dof, fxaa, motionblur, radialblur, velocityblur; all when none is named),
    /// with the forward render manager, or the deferred one when given "deferred".
    /// </summary>
    public class ExampleGame : Game
    {
        private readonly string[] args;
        private ExampleScene scene;
        private SceneObject movingBox;
        private float time;

        public ExampleGame(string[] args)
        {
            this.args = args;
            // The manager is not stored in a field; constructing it attaches it to this game.
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 480, PreferHalfPixelOffset = true };
        }

        private bool Wants(string name)
        {
            // True when the name was given, or when no argument other than "deferred" was given.
            // With args {"deferred"} every processor is added; with {"fxaa"} only FXAA is added.
            return args.Contains(name) || !args.Any(arg => arg != "deferred");
        }

        protected override void Initialize()
        {
            base.Initialize();
            new SunBurnCoreSystem(Services);
            scene = new ExampleScene(GraphicsDevice, args.Contains("deferred"));
            scene.AddBox(new Vector3(-1.5f, 0, -6), 1.5f, Color.OrangeRed);
            scene.AddBox(new Vector3(2, 0.5f, -20), 3, Color.LimeGreen);
            scene.AddBox(new Vector3(-6, 2, -45), 6, Color.CornflowerBlue);
            movingBox = scene.AddBox(new Vector3(0, -1, -8), 1, Color.Gold);

            WELRORIOPostProcessorsEntity entity = scene.AddPostProcessors();
            if (Wants("dof"))
                entity.Components.Add(new DepthOfFieldComponent { FocalDistance = 6, FocalWidth = 4, FarPlane = 0 });
            if (Wants("fxaa"))
                entity.Components.Add(new FXAAComponent { Enabled = true });
            if (Wants("motionblur"))
                entity.Components.Add(new MotionBlurNvComponent { Intensity = 1 });
            if (Wants("radialblur"))
                entity.Components.Add(new RadialBlurComponent { BlurScale = 0.05f });
            if (Wants("velocityblur"))
                entity.Components.Add(new VelocityBufferMotionBlurComponent { BlurScale = 1 });
            // Called after every component is added; the manager tests show that processors stay
            // idle until preferences are applied.
            scene.ApplyPreferences(DetailPreference.High);
        }

        protected override void Draw(GameTime gameTime)
        {
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The box swings between x = -3 and 3, one cycle every 2π/4 ≈ 1.57 s, while the view
            // yaws up to 0.5 radians each way.
            movingBox.World = Matrix.CreateTranslation(3 * (float)Math.Sin(4 * time), -1, -8);
            scene.RenderFrame(Matrix.CreateRotationY(0.5f * (float)Math.Sin(1.5f * time)), gameTime);
            base.Draw(gameTime);
        }

        public static void Main(string[] args)
        {
            using (ExampleGame game = new ExampleGame(args))
                game.Run();
        }
    }
}
