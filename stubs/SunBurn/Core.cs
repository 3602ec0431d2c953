// Stand-in for the SunBurn engine (SynapseGaming.LightingSystem.Core): a plain scene, its managers,
// entities, preferences and per-frame state, with only the members that the plug-in and the example
// host call. It is not the engine.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Rendering;

namespace SynapseGaming.LightingSystem.Core
{
    /// <summary>
    /// What a manager sees of the scene that owns it.
    /// </summary>
    public interface IManagerServiceProvider
    {
    }

    /// <summary>
    /// A manager that a scene runs; the scene keeps one for each <see cref="ManagerType"/>.
    /// </summary>
    public interface IManager
    {
        Type ManagerType { get; }
        void ApplyPreferences(ISystemPreferences preferences);
        void Update(GameTime gameTime);
    }

    /// <summary>
    /// The manager that runs the post-processors around each frame.
    /// </summary>
    public interface IPostProcessManager : IManager
    {
        void AddPostProcessor(IPostProcessor postProcessor);
        void RemovePostProcessor(IPostProcessor postProcessor);
        void BeginFrameRendering(ISceneState scenestate);
        void EndFrameRendering();
    }

    /// <summary>
    /// A plug-in that the scene hands its service provider to.
    /// </summary>
    public interface IPlugin
    {
        void Initialize(IManagerServiceProvider sceneinterface);
        void Unload();
    }

    /// <summary>
    /// How much detail an engine feature renders with.
    /// </summary>
    public enum DetailPreference
    {
        High,
        Off
    }

    public interface ISystemPreferences
    {
        DetailPreference PostProcessingDetail { get; }
    }

    public class SystemPreferences : ISystemPreferences
    {
        public DetailPreference PostProcessingDetail { get; set; }
    }

    /// <summary>
    /// The scene's environment settings.
    /// </summary>
    public class SceneEnvironment
    {
        public float VisibleDistance { get; set; }
    }

    /// <summary>
    /// The camera and buffers of the frame being rendered.
    /// </summary>
    public interface ISceneState
    {
        Matrix View { get; }
        Matrix Projection { get; }
        Matrix ViewToWorld { get; }
        BoundingFrustum ViewFrustum { get; }
        SceneEnvironment Environment { get; }
        FrameBuffers FrameBuffers { get; }
    }

    public class SceneState : ISceneState
    {
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }
        public Matrix ViewToWorld { get; private set; }
        public BoundingFrustum ViewFrustum { get; private set; }
        public SceneEnvironment Environment { get; private set; }
        public FrameBuffers FrameBuffers { get; private set; }

        /// <summary>
        /// Sets the camera and buffers for the next frame.
        /// </summary>
        public void BeginFrameRendering(Matrix view, Matrix projection, SceneEnvironment environment, FrameBuffers frameBuffers)
        {
            View = view;
            Projection = projection;
            ViewToWorld = Matrix.Invert(view);
            ViewFrustum = new BoundingFrustum(view * projection);
            Environment = environment;
            FrameBuffers = frameBuffers;
        }
    }

    /// <summary>
    /// The frame's screen-sized buffers, created when first asked for, one Single-format target a type.
    /// </summary>
    public class FrameBuffers
    {
        private readonly GraphicsDevice device;
        private readonly Dictionary<FrameBufferType, RenderTarget2D> buffers = new Dictionary<FrameBufferType, RenderTarget2D>();

        public FrameBuffers(GraphicsDevice device, int width, int height)
        {
            this.device = device;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public RenderTarget2D GetBuffer(FrameBufferType type, bool create)
        {
            RenderTarget2D buffer;
            if (!buffers.TryGetValue(type, out buffer) && create)
                buffers[type] = buffer = new RenderTarget2D(device, Width, Height, false, SurfaceFormat.Single, DepthFormat.None);
            return buffer;
        }
    }

    /// <summary>
    /// Holds the game's services and graphics device for the scenes.
    /// </summary>
    public class SunBurnCoreSystem
    {
        public SunBurnCoreSystem(IServiceProvider services)
        {
            Services = services;
            GraphicsDeviceManager = (IGraphicsDeviceService)services.GetService(typeof(IGraphicsDeviceService));
            Instance = this;
        }

        public static SunBurnCoreSystem Instance { get; private set; }
        public IServiceProvider Services { get; private set; }
        public IGraphicsDeviceService GraphicsDeviceManager { get; private set; }
    }

    public interface ISceneEntity
    {
        Collection<BaseComponent> Components { get; }
    }

    /// <summary>
    /// An object placed in a scene; its components are attached when added to <see cref="Components"/>.
    /// </summary>
    public class SceneEntity : ISceneEntity
    {
        public SceneEntity()
        {
            Components = new ComponentCollection(this);
            Init(string.Empty, false);
        }

        public bool InfiniteBounds { get; private set; }
        public Collection<BaseComponent> Components { get; private set; }

        /// <summary>
        /// Runs when the entity is created.
        /// </summary>
        protected virtual void Init(string name, bool infinitebounds)
        {
            InfiniteBounds = infinitebounds;
        }

        private class ComponentCollection : Collection<BaseComponent>
        {
            private readonly ISceneEntity owner;

            public ComponentCollection(ISceneEntity owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, BaseComponent item)
            {
                base.InsertItem(index, item);
                item.SetParent(owner);
                item.OnInitialize();
            }

            protected override void RemoveItem(int index)
            {
                BaseComponent item = this[index];
                base.RemoveItem(index);
                item.OnRemovedFromParentObject();
                item.SetParent(null);
            }
        }
    }

    /// <summary>
    /// The entities submitted to a scene.
    /// </summary>
    public class ObjectManager
    {
        internal readonly List<ISceneEntity> Entities = new List<ISceneEntity>();

        public void Submit(ISceneEntity entity)
        {
            Entities.Add(entity);
        }

        /// <summary>
        /// Adds the meshes of every submitted scene object to the list.
        /// </summary>
        public void FindFast(List<RenderableMesh> meshes)
        {
            foreach (ISceneEntity entity in Entities)
                if (entity is SceneObject)
                    meshes.AddRange(((SceneObject)entity).RenderableMeshes);
        }
    }

    /// <summary>
    /// A scene: its objects and the managers that render it. The newest scene is the active one.
    /// </summary>
    public class SceneInterface : IManagerServiceProvider
    {
        private readonly Dictionary<Type, IManager> managers = new Dictionary<Type, IManager>();

        public SceneInterface()
        {
            ObjectManager = new ObjectManager();
            ActiveSceneInterface = this;
        }

        public static SceneInterface ActiveSceneInterface { get; private set; }
        public ObjectManager ObjectManager { get; private set; }

        public IRenderManager RenderManager
        {
            get { return (IRenderManager)Find(typeof(IRenderManager)); }
        }

        public IPostProcessManager PostProcessManager
        {
            get { return (IPostProcessManager)Find(typeof(IPostProcessManager)); }
        }

        /// <summary>
        /// Adds the manager, replacing any of the same <see cref="IManager.ManagerType"/>.
        /// </summary>
        public void AddManager(IManager manager)
        {
            managers[manager.ManagerType] = manager;
        }

        private IManager Find(Type managerType)
        {
            IManager manager;
            managers.TryGetValue(managerType, out manager);
            return manager;
        }

        public void ApplyPreferences(ISystemPreferences preferences)
        {
            foreach (IManager manager in managers.Values)
                manager.ApplyPreferences(preferences);
        }

        /// <summary>
        /// Updates the components of every submitted entity, then the managers.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (ISceneEntity entity in ObjectManager.Entities)
                foreach (BaseComponent component in entity.Components)
                    component.OnUpdate(gameTime);
            foreach (IManager manager in managers.Values)
                manager.Update(gameTime);
        }

        /// <summary>
        /// Hands the frame to the render manager, then to the post-process manager.
        /// </summary>
        public void BeginFrameRendering(ISceneState sceneState)
        {
            if (RenderManager != null)
                RenderManager.BeginFrameRendering(sceneState);
            if (PostProcessManager != null)
                PostProcessManager.BeginFrameRendering(sceneState);
        }

        public void EndFrameRendering()
        {
            if (PostProcessManager != null)
                PostProcessManager.EndFrameRendering();
        }
    }
}
