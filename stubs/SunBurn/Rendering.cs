// Stand-in for the SunBurn engine (SynapseGaming.LightingSystem.Rendering): plain mesh drawing, the
// post-processor base and the full-frame quad, with only the members that the plug-in and the example
// host call. It is not the engine's renderer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;

namespace SynapseGaming.LightingSystem.Rendering
{
    public enum FrameBufferType
    {
        Depth,
        LinearDepth
    }

    /// <summary>
    /// One step of the post-processing chain. Processors begin in order and end in reverse.
    /// </summary>
    public interface IPostProcessor
    {
        /// <summary>
        /// Returns true when the processor takes part in this frame.
        /// </summary>
        bool BeginFrameRendering(ISceneState scenestate, int usageIndex);
        void EndFrameRendering();
        void Unload();
        void ApplyPreferences(ISystemPreferences preferences);
    }

    /// <summary>
    /// A processor that redirects the frame into its own render target while it is open.
    /// </summary>
    public abstract class BaseRenderTargetPostProcessor : IPostProcessor
    {
        protected BaseRenderTargetPostProcessor()
        {
            GraphicsDeviceManager = SunBurnCoreSystem.Instance.GraphicsDeviceManager;
        }

        public IGraphicsDeviceService GraphicsDeviceManager { get; private set; }

        /// <summary>
        /// The target that the frame is drawn into while this processor is open.
        /// </summary>
        public RenderTarget2D ProcessorRenderTarget { get; private set; }

        /// <summary>
        /// The target that was set when this processor began; null for the back buffer.
        /// </summary>
        public RenderTarget2D PreviousRenderTarget { get; private set; }
        public Viewport PreviousViewport { get; private set; }
        public ISceneState SceneState { get; private set; }

        /// <summary>
        /// Remembers the current target and viewport, then sets a viewport-sized target of its own.
        /// </summary>
        public virtual bool BeginFrameRendering(ISceneState scenestate, int usageIndex)
        {
            GraphicsDevice device = GraphicsDeviceManager.GraphicsDevice;
            RenderTargetBinding[] bindings = device.GetRenderTargets();
            PreviousRenderTarget = bindings.Length > 0 ? (RenderTarget2D)bindings[0].RenderTarget : null;
            PreviousViewport = device.Viewport;
            SceneState = scenestate;

            if (ProcessorRenderTarget != null && (ProcessorRenderTarget.Width != PreviousViewport.Width || ProcessorRenderTarget.Height != PreviousViewport.Height))
                Unload();
            if (ProcessorRenderTarget == null)
                ProcessorRenderTarget = new RenderTarget2D(device, PreviousViewport.Width, PreviousViewport.Height, false, SurfaceFormat.Color, DepthFormat.Depth24);

            device.SetRenderTarget(ProcessorRenderTarget);
            return true;
        }

        /// <summary>
        /// Sets the previous target back.
        /// </summary>
        public virtual void EndFrameRendering()
        {
            GraphicsDeviceManager.GraphicsDevice.SetRenderTarget(PreviousRenderTarget);
        }

        public virtual void Unload()
        {
            if (ProcessorRenderTarget != null)
                ProcessorRenderTarget.Dispose();
            ProcessorRenderTarget = null;
        }

        public abstract void ApplyPreferences(ISystemPreferences preferences);
    }

    /// <summary>
    /// Draws one quad over the whole target, with position and texture coordinate, through the
    /// effect pass applied last.
    /// </summary>
    public static class FullFrameQuad
    {
        private static readonly VertexPositionTexture[] Vertices =
        {
            new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
            new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
            new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
            new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1))
        };

        public static void Render(GraphicsDevice device, int width, int height)
        {
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, Vertices, 0, 2);
        }
    }

    /// <summary>
    /// A drawable part of a scene object, placed by the object's world matrix.
    /// </summary>
    public class RenderableMesh
    {
        public RenderableMesh(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, PrimitiveType primitiveType, int primitiveCount)
        {
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            PrimitiveType = primitiveType;
            PrimitiveCount = primitiveCount;
            VertexCount = vertexBuffer.VertexCount;
        }

        public SceneObject SceneObject { get; internal set; }

        public Matrix World
        {
            get { return SceneObject.World; }
        }

        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public int VertexStreamOffset { get; private set; }
        public PrimitiveType PrimitiveType { get; private set; }
        public int ElementStart { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int VertexBase { get; private set; }
        public int VertexCount { get; private set; }
    }

    /// <summary>
    /// An entity with meshes, drawn by the render manager once submitted to the scene.
    /// </summary>
    public class SceneObject : SceneEntity
    {
        private readonly BoundingBox objectBoundingBox;

        public SceneObject(BoundingBox objectBoundingBox, params RenderableMesh[] meshes)
        {
            this.objectBoundingBox = objectBoundingBox;
            foreach (RenderableMesh mesh in meshes)
                mesh.SceneObject = this;
            RenderableMeshes = new ReadOnlyCollection<RenderableMesh>(meshes);
            World = Matrix.Identity;
        }

        public ReadOnlyCollection<RenderableMesh> RenderableMeshes { get; private set; }
        public Matrix World { get; set; }

        public BoundingBox WorldBoundingBox
        {
            get { return BoundingBox.CreateFromPoints(objectBoundingBox.GetCorners().Select(corner => Vector3.Transform(corner, World))); }
        }
    }

    public interface IRenderManager : IManager
    {
        void BeginFrameRendering(ISceneState sceneState);
        void Render();
    }

    /// <summary>
    /// Draws every submitted scene object's meshes with MonoGame's BasicEffect, using their vertex
    /// colours, into the current target.
    /// </summary>
    public abstract class BaseRenderManager : IRenderManager
    {
        private readonly BasicEffect effect;

        protected BaseRenderManager(IGraphicsDeviceService graphicsDeviceManager)
        {
            GraphicsDeviceManager = graphicsDeviceManager;
            effect = new BasicEffect(graphicsDeviceManager.GraphicsDevice) { VertexColorEnabled = true };
        }

        protected IGraphicsDeviceService GraphicsDeviceManager { get; private set; }
        protected ISceneState SceneState { get; private set; }

        public Type ManagerType
        {
            get { return typeof(IRenderManager); }
        }

        public void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        public void Update(GameTime gameTime)
        {
        }

        public void BeginFrameRendering(ISceneState sceneState)
        {
            SceneState = sceneState;
        }

        /// <summary>
        /// Clears the current target to black and draws the scene.
        /// </summary>
        public virtual void Render()
        {
            GraphicsDevice device = GraphicsDeviceManager.GraphicsDevice;
            device.Clear(Color.Black);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;

            List<RenderableMesh> meshes = new List<RenderableMesh>();
            SceneInterface.ActiveSceneInterface.ObjectManager.FindFast(meshes);
            effect.View = SceneState.View;
            effect.Projection = SceneState.Projection;
            foreach (RenderableMesh mesh in meshes)
            {
                effect.World = mesh.World;
                effect.CurrentTechnique.Passes[0].Apply();
                device.SetVertexBuffer(mesh.VertexBuffer, mesh.VertexStreamOffset);
                device.Indices = mesh.IndexBuffer;
                device.DrawIndexedPrimitives(mesh.PrimitiveType, mesh.VertexBase, mesh.ElementStart, mesh.PrimitiveCount);
            }
        }
    }
}

namespace SynapseGaming.LightingSystem.Rendering.Forward
{
    /// <summary>
    /// The forward render manager: draws the scene and nothing else.
    /// </summary>
    public class RenderManager : BaseRenderManager
    {
        public RenderManager(IGraphicsDeviceService graphicsDeviceManager)
            : base(graphicsDeviceManager)
        {
        }
    }
}

namespace SynapseGaming.LightingSystem.Rendering.Deferred
{
    /// <summary>
    /// The deferred render manager: clears the frame's Depth and LinearDepth buffers to the far
    /// value, then draws the scene.
    /// </summary>
    public class DeferredRenderManager : BaseRenderManager
    {
        public DeferredRenderManager(IGraphicsDeviceService graphicsDeviceManager)
            : base(graphicsDeviceManager)
        {
        }

        public override void Render()
        {
            GraphicsDevice device = GraphicsDeviceManager.GraphicsDevice;
            RenderTargetBinding[] bindings = device.GetRenderTargets();
            foreach (FrameBufferType type in new[] { FrameBufferType.Depth, FrameBufferType.LinearDepth })
            {
                device.SetRenderTarget(SceneState.FrameBuffers.GetBuffer(type, true));
                device.Clear(Color.White);
            }
            device.SetRenderTargets(bindings);
            base.Render();
        }
    }
}
