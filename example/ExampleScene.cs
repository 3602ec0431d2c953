using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using SynapseGaming.LightingSystem.Rendering.Forward;

namespace AlreLin.SBPostProcessors.Example
{
    /// <summary>
    /// The engine's part that a game does around the plug-in: a scene with a render manager, plain
    /// meshes, the post-processors entity, and each frame's update and rendering.
    /// </summary>
    public class ExampleScene
    {
        private static readonly short[] BoxIndices =
        {
            0, 1, 2, 1, 3, 2, 4, 6, 5, 5, 6, 7, 0, 4, 1, 1, 4, 5,
            2, 3, 6, 3, 7, 6, 0, 2, 4, 2, 6, 4, 1, 5, 3, 3, 5, 7
        };

        private readonly GraphicsDevice device;

        /// <summary>
        /// Makes the scene active, with the forward render manager or the deferred one.
        /// </summary>
        public ExampleScene(GraphicsDevice device, bool deferred)
        {
            this.device = device;
            Scene = new SceneInterface();
            IGraphicsDeviceService graphics = SunBurnCoreSystem.Instance.GraphicsDeviceManager;
            Scene.AddManager(deferred ? (IRenderManager)new DeferredRenderManager(graphics) : new RenderManager(graphics));
            FrameBuffers = new FrameBuffers(device, device.Viewport.Width, device.Viewport.Height);
            Environment = new SceneEnvironment { VisibleDistance = 100 };
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, device.Viewport.AspectRatio, 0.1f, 100);
        }

        public SceneInterface Scene { get; private set; }
        public SceneState State { get; private set; } = new SceneState();
        public FrameBuffers FrameBuffers { get; private set; }
        public SceneEnvironment Environment { get; private set; }
        public Matrix Projection { get; set; }

        /// <summary>
        /// Submits a box of the given size and colour, centred at the position.
        /// </summary>
        public SceneObject AddBox(Vector3 position, float size, Color color)
        {
            VertexPositionColor[] vertices = new VertexPositionColor[8];
            for (int i = 0; i < 8; i++)
                vertices[i] = new VertexPositionColor(new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) - new Vector3(0.5f), color);
            VertexBuffer vertexBuffer = new VertexBuffer(device, VertexPositionColor.VertexDeclaration, 8, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, BoxIndices.Length, BufferUsage.None);
            indexBuffer.SetData(BoxIndices);

            SceneObject box = new SceneObject(new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f)),
                new RenderableMesh(vertexBuffer, indexBuffer, PrimitiveType.TriangleList, 12));
            box.World = Matrix.CreateScale(size) * Matrix.CreateTranslation(position);
            Scene.ObjectManager.Submit(box);
            return box;
        }

        /// <summary>
        /// Creates the post-processors entity in the active scene and submits it.
        /// </summary>
        public WELRORIOPostProcessorsEntity AddPostProcessors()
        {
            WELRORIOPostProcessorsEntity entity = new WELRORIOPostProcessorsEntity();
            Scene.ObjectManager.Submit(entity);
            return entity;
        }

        public void ApplyPreferences(DetailPreference postProcessingDetail)
        {
            Scene.ApplyPreferences(new SystemPreferences { PostProcessingDetail = postProcessingDetail });
        }

        /// <summary>
        /// Updates the scene, then begins frame rendering and renders the scene.
        /// </summary>
        public void BeginFrame(Matrix view, GameTime gameTime)
        {
            Scene.Update(gameTime);
            State.BeginFrameRendering(view, Projection, Environment, FrameBuffers);
            Scene.BeginFrameRendering(State);
            Scene.RenderManager.Render();
        }

        /// <summary>
        /// Ends frame rendering, which runs the post-processors' ends.
        /// </summary>
        public void EndFrame()
        {
            Scene.EndFrameRendering();
        }

        /// <summary>
        /// Updates and renders one frame; without a game time, with a zero one.
        /// </summary>
        public void RenderFrame(Matrix view, GameTime gameTime = null)
        {
            BeginFrame(view, gameTime ?? new GameTime());
            EndFrame();
        }
    }
}
