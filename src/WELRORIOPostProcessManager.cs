using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// A modified version of the SynapseGaming PostProcessManager, Fixes some naming issues and makes it no longer abstract + Adds a few no biggy things
    /// The new additions allows us to add in effects that are included in the DefferedRenderer's post process pipeline
    /// </summary>
    public class WELRORIOPostProcessManager : IPostProcessManager
    {
        #region Variables
        // If postprocess is allowed to be processed upon and resets the BaseRenderer target, ie. Renders for post process rendering
        bool resetRenderTargets;

        // A reference to see if the postprocess should be turned off or on when setting preferences
        bool postProcessingOn;

        /// <summary>
        /// Graphics Device
        /// </summary>
        public IGraphicsDeviceService GraphicsDeviceManager
        {
            // The device service given to the constructor, never replaced.
            get { return graphicsDeviceManager; }
        }

        // A list of post processors that have been added to this manager
        readonly List<IPostProcessor> postProcessors = new List<IPostProcessor>();

        // Manager Type
        public Type ManagerType
        {
            // Reported as IPostProcessManager so the scene treats this as its post-process
            // manager.
            get { return typeof ( IPostProcessManager ); }
        }

        // Process Order
        public int ManagerProcessOrder
        {
            get { return managerProcessOrder; }
            set { managerProcessOrder = value; }
        }
        /// <summary>
        /// Default order is 20.
        /// </summary>
        int managerProcessOrder = 20;

        // Our graphics device
        readonly IGraphicsDeviceService graphicsDeviceManager;
        #endregion

        /// <summary>
        /// Constructor, Requires GraphicsDevice
        /// </summary>
        public WELRORIOPostProcessManager ( IGraphicsDeviceService graphicsDeviceManager )
		{
            // Starts true so the first rendered frame unloads every processor once.
            this.graphicsDeviceManager = graphicsDeviceManager;
            resetRenderTargets = true;
		}

        /// <summary>
        /// Add a post process to the pipeline
        /// </summary>
        public void AddPostProcessor ( IPostProcessor postProcessor )
        {
            // Post processor gets added to the end of the list
            postProcessors.Add ( postProcessor );

            // Reset the PostProcessor before running
            resetRenderTargets = true;
        }

        /// <summary>
        /// This allows us to control where our processor goes in mids of pipeline  
        /// Depth processors are inserted before the last processor, full screen quad processors at the start
        /// </summary>
        /// <param name="processor">Processor to inject</param>
        internal void InsertInternalProcessor(IPostProcessor processor)
        {
            // Depth processors go before the last entry, or first on an empty list. Other types
            // are not inserted at all.
            if (processor is DepthPostProcessor)
                postProcessors.Insert ( Math.Max ( postProcessors.Count - 1, 0 ), processor );
            else if (processor is FullScreenQuadProcessor)
                postProcessors.Insert(0, processor);

            // This means it will have to Reset the Texture Map and apply the Effect
            resetRenderTargets = true;
        }

        /// <summary>
        /// Removes the Post Process from the pipeline
        /// </summary>
        public void RemovePostProcessor ( IPostProcessor postProcessor )
        {
            // Removing an absent processor is a no-op, but the reset flag is still set.
            postProcessors.Remove ( postProcessor );

            // Reset RendererTargets
            resetRenderTargets = true;
        }

        /// <summary>
        /// Reset Post Process map
        /// </summary>
        void ResetRenderTargets()
        {
            // Runs at most once per change; the flag is cleared before unloading.
            if (!resetRenderTargets)
                return;

            // turn off reset flag
            resetRenderTargets = false;

            // Unload is the hook for processors to drop cached targets and buffers.
            for (int i = 0; i < postProcessors.Count; i++)
                postProcessors[i].Unload();
		}


        /// <summary>
        /// Processors are unloaded and then removed, so they must be added again afterwards.
        /// </summary>
        public void Unload ( )
        {
            // Unload all the processors
            for ( int i = 0; i < postProcessors.Count; i++ )
                postProcessors[i].Unload ( );

            // Perform a clear for post processors since they are being unloaded
            Clear ( );
        }

        /// <summary>
        /// Until this is called postProcessingOn stays false and no processor runs.
        /// </summary>
        public void ApplyPreferences ( ISystemPreferences preferences )
        {
            // Check if post processing is off
            postProcessingOn = ( preferences.PostProcessingDetail != DetailPreference.Off );

            // Force each post process to apply the preferences
            for ( int i = 0; i < postProcessors.Count; i++ )
                postProcessors[i].ApplyPreferences ( preferences );
        }

        public void Clear ( )
        {
            // Clear all of the post processors           
            postProcessors.Clear ();
        }

        /// <summary>
        /// Always returns the currently active scene interface rather than the one the manager was
        /// added to.
        /// </summary>
        public IManagerServiceProvider OwnerSceneInterface
        {
            get { return SceneInterface.ActiveSceneInterface; }
        }

        /// <summary>
        /// Processors do not need per-update work here.
        /// </summary>
        public void Update ( GameTime gameTime )
        { }

        public void BeginFrameRendering ( ISceneState scenestate )
        {
            // Post Processing Off
            if ( !postProcessingOn )
                return;

            // Reset the render maps if needed
            ResetRenderTargets ( );

            // Start the pipeline with the diffuse map
            int usageIndex = 0;
            // usageIndex only advances for processors that return true, so it counts the active
            // ones.
            for ( int i = 0; i < postProcessors.Count; i++ )
                if ( postProcessors[i].BeginFrameRendering ( scenestate, usageIndex ) )
                    ++usageIndex;
        }

        /// <summary>
        /// Processors are closed in reverse of the order they began, like a stack.
        /// </summary>
        public void EndFrameRendering ( )
        {
            // Check if we are post processing
            if ( !postProcessingOn )
                return;

            // Stop the pipeline
            for ( int i = postProcessors.Count - 1; i >= 0; i-- )
                postProcessors[i].EndFrameRendering();
        }
    }
}
