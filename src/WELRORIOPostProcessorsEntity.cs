using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Serialization;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using SynapseGaming.LightingSystem.Rendering.Forward;

namespace AlreLin.SBPostProcessors
{
    // Serializable
    [Serializable]
    // This Attributes allows us to place this empty entity within the editor
    [EditorCreatedObject]
    public class WELRORIOPostProcessorsEntity : SceneEntity, IPlugin
    {
        /// <summary>
        /// Set by Init or by ManualInit, whichever runs last.
        /// </summary>
        private ResourceContentManager content;

        // Effect used to generate the depth map
        private Effect depthEffect;

        /// <summary>
        /// Content Manager to load our shaders
        /// </summary>
        public ResourceContentManager ShaderContent
        {
            get { return content; }
            private set { content = value; }
        }

        /// <summary>
        /// Reference to the DepthMap, Changed in the Post Process Side
        /// </summary>
        public static RenderTarget2D DepthMap
        { get; set; }

        /// <summary>
        /// Reference to the Entity, for use in increasing performance
        /// </summary>
        public static List<RenderableMesh> Entities = new List<RenderableMesh>();

        /// <summary>
        /// This is to be used when using Forward Rendering, Allows the User to pass in a RenderTarget
        /// Allows the user to save on precious memory
        /// If you are not using Forward Rendering this -property- will be ignored
        /// </summary>
        public static RenderTarget2D UserGeneratedDepthMap
        { get; set; }

        /// <summary>
        /// If Set to True, The Depth Map will be generated via a generated rendertarget (Only when u are not using the Deferred Render Engine)
        /// If set to false, the Depth Map will be ignored and you must use your own generated Depth Map, That you must generate (Use UserGeneratedDepthMap in this class for this)
        /// </summary>
        [EditorProperty(true, Description = "Generate Depth Map", ToolTipText="If using Forward Rendering, a Depth map is required for certain effects\n" +
            "If set to true, One will be created unless Deferred rendering is being used then the Pre-Generated one will be used\n" +
            "If set to false, one must be provided via code by the user and set to WELRORIOPostProcessorsEntity.UserGeneratedDepthMap" )]
        [SerializeMember]
        public static bool GenerateDepthMap
        { get; set; }

        /// <summary>
        /// Manual init since we don't have access to the service provider yet
        /// To be called before the scene is actually created
        /// </summary>
        /// <param name="serviceProvider">Scene Game Service Provider</param>
        public void ManualInit ( IServiceProvider serviceProvider )
        {
            // Lets components load shaders before Init has a scene to run against.
            ShaderContent = new ResourceContentManager ( serviceProvider, AlreLin.SBPostProcessors.ShaderResourceXbox.ResourceManager );
        }

        /// <summary>
        /// On Initialize, Adding Scene Strings and vars that are updated this is set in a request for loadable
        /// </summary>
        /// <param name="name"></param>
        /// <param name="infinitebounds"></param>
        protected override void Init ( string name, bool infinitebounds )
        {
            // The base runs first; without an active scene no manager or content is set up.
            base.Init ( name, infinitebounds );

            // With no active scene, content stays null unless ManualInit was called.
            if ( null == SceneInterface.ActiveSceneInterface )
                return;

            // This replaces any content manager made by ManualInit.
            content = new ResourceContentManager ( SunBurnCoreSystem.Instance.Services, AlreLin.SBPostProcessors.ShaderResourceXbox.ResourceManager );

            // Each Init adds another manager to the active scene.
            SceneInterface.ActiveSceneInterface.AddManager ( new WELRORIOPostProcessManager ( SunBurnCoreSystem.Instance.GraphicsDeviceManager ) );

            // Test if we are using Forward Rendering, Required for Depth Map Generation
            if ( SceneInterface.ActiveSceneInterface.RenderManager is SynapseGaming.LightingSystem.Rendering.Forward.RenderManager )
            {

                // Forward rendering turns this on here, unless the user has supplied
                // UserGeneratedDepthMap.
                if ( UserGeneratedDepthMap == null )
                    GenerateDepthMap = true;

                // Load the effects for the depth map if needed
                depthEffect = content.Load<Effect> ( "DepthXbox" );
                // Added through AddPostProcessor at the end of the list, not through
                // InsertInternalProcessor.
                SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor
                    ( new DepthPostProcessor ( depthEffect ) );
            }
        }

        /// <summary>
        /// Takes the GraphicsDevice Service from the user
        /// </summary>
        /// <param name="sceneinterface">Still not sure what this is for because INIT is the auto method called in the scene</param>
        public void Initialize ( IManagerServiceProvider sceneinterface )
        {
        }

        /// <summary>
        /// Required by the plugin interface, nothing is unloaded here
        /// </summary>
        public void Unload ( )
        {
        }
    }
}
