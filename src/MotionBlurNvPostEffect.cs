using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Rendering.Deferred;
using SynapseGaming.LightingSystem.Core;


namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// Full-screen camera motion blur. Each pixel is rebuilt from depth with the inverse
    /// view-projection, then projected with last frame's view-projection to find how far it moved.
    /// </summary>
    public class MotionBlurNvPostEffect : BaseRenderTargetPostProcessor
    {
        #region Public Members

        /// <summary>
        /// Allows client code to enable or disable Motion Blur when it requires toggling without
        /// destroying and recreating the processor. Currently (until further profiling is done) 
        /// this is very light weight so when disabled actually lose performance. It is ideal that 
        /// when toggling Motion Blur that the post processor is destroyed.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// A float value representing the Blur Scale value as set
        /// in the ParticleComponent's BlurScale property.
        /// </summary>
        public float BlurScale { get; set; }

        /// <summary>
        /// Integer value of how many blurred frames should be stacked to create the effect.
        /// </summary>
        public int MotionBlurSamplesToApply { get; set; }

        /// <summary>
        /// Recommended values are between 0.1f and 1.0f. Values over 1.0f for Intensity might cause overflow.
        /// </summary>
        public float Intensity { get; set; }

        #endregion Public Members

        #region Private Members

        /// <summary>
        /// Texture representing the DepthBuffer
        /// </summary>
        private RenderTarget2D depth;

        /// <summary>
        ///  The effect reference being used by this post processor.
        /// </summary>
        private Effect blur;

        /// <summary>
        /// Current View Projection Inverse as a matrix
        /// </summary>
        private Matrix currentViewProjectionInverse;

        /// <summary>
        /// Last Frame View Projection as Matrix
        /// </summary>
        private Matrix previousViewProjection;

        /// <summary>
        /// Current CameraQuaternion rotation.
        /// </summary>
        private Quaternion rotation;

        /// <summary>
        /// Last Frame's CameraQuaternion rotation.
        /// </summary>
        private Quaternion lastRotation;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Constructs a MotionBlurNvPostEffect that uses the given, already loaded effect.
        /// </summary>
        /// <param name="effect"></param>
        internal MotionBlurNvPostEffect(Effect effect)
        {
            // The effect is borrowed from the component that loaded it and is never disposed here.
            blur = effect;
         }

        #endregion Constructors

        #region Protected Members

        /// <summary>
        /// This processor is not configured for use with XBox.
        /// </summary>
        /// <param name="preferences"></param>
        public override void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        public override void Unload()
        {
            base.Unload();
        }

        /// <summary>
        /// If conditions for Motion Blur are satisfied the effect is processed and applied, 
        /// else when conditions are not correct a simple PointCopy is applied to make sure the
        /// render target is pushed to the back buffer.
        /// </summary>
        public override void EndFrameRendering()
        {
            // The render target is captured before base.EndFrameRendering runs, because it is
            // drawn as the source texture afterwards.
            RenderTarget2D pre = ProcessorRenderTarget;

            base.EndFrameRendering();
            
            // Blur runs only when the camera rotation changed since the last blurred frame. A
            // camera that only moves position takes the plain copy path.
            if (CheckRotation() && Enabled)
            {
                // configure post opaque states...
                GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                // An opaque blend overwrites the back buffer rather than mixing with it.
                GraphicsDeviceManager.GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;

                // The deferred renderer supplies its own depth buffer. Other renderers rely on the
                // static depth map that the entity provides.
                if(SceneInterface.ActiveSceneInterface.RenderManager is DeferredRenderManager)
                {
                    // configure texture resources: o[0] = current frame depth buffer
                    depth = SceneState.FrameBuffers.GetBuffer(FrameBufferType.Depth, true);
                }
                else
                {
                    depth = WELRORIOPostProcessorsEntity.DepthMap;
                }

                // build up the inverse combined matrix used for decoding depth.
                Matrix viewProjection = SceneState.View * SceneState.Projection;
                // A pixel's depth, unprojected through this inverse, gives a world
                // position. Projecting that position with previousViewProjection gives its
                // last-frame screen position.
                currentViewProjectionInverse = Matrix.Invert(viewProjection);

                // Builds a name such as "CameraMotionBlur8". The name must match a technique in
                // the shader.
                blur.CurrentTechnique = blur.Techniques["CameraMotionBlur" + MotionBlurSamplesToApply.ToString()];

                blur.Parameters["g_ViewProjectionInverseMatrix"].SetValue(currentViewProjectionInverse);
                
                // On the first blurred frame this is still the default all-zero matrix.
                blur.Parameters["g_PreviousViewProjectionMatrix"].SetValue(previousViewProjection);
                // Source and destination both take the previous viewport size, so the blur is
                // drawn at the same size as its input.
                blur.Parameters["g_vSourceDimensions"].SetValue(new Vector2(PreviousViewport.Width, PreviousViewport.Height));
                blur.Parameters["g_vDestinationDimensions"].SetValue(new Vector2(PreviousViewport.Width, PreviousViewport.Height));
                blur.Parameters["Intensity"].SetValue(Intensity);
                
                // configure sampler states / textures 
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = pre;
                // Slot 1 must hold depth to match sampler 1, which is set to PointClamp above.
                GraphicsDeviceManager.GraphicsDevice.Textures[1] = depth;

                blur.CurrentTechnique.Passes[0].Apply();
                
                FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width, 
                    PreviousViewport.Height); 

                // Both are updated only on blurred frames. A frame skipped for no rotation
                // therefore keeps the older matrices as "previous".
                previousViewProjection = viewProjection;
                // set the current rotation to the last!
                lastRotation = rotation;


                // reset post opaque states...
                GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            else
            {
                // if the motion blur effect is off...

                GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.None;
                // With no blur, the frame is still copied to the output. Without this the scene
                // would not be shown.
                GraphicsDeviceManager.GraphicsDevice.BlendState = BlendState.Opaque;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

                // This technique samples only slot 0, so depth is not bound here.
                blur.CurrentTechnique = blur.Techniques["NoCameraMotionBlur"];
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = pre;
                blur.CurrentTechnique.Passes[0].Apply();
                FullFrameQuad.Render(GraphicsDeviceManager.GraphicsDevice, PreviousViewport.Width,
                    PreviousViewport.Height); 
                       
                // The depth state is restored for later rendering. Blend and sampler states are
                // left as set above.
                GraphicsDeviceManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        #endregion Protected Members

        #region Private Members

        /// <summary>
        /// Checks to see if the rotation has changed between two frames. Returns true if it has, false
        /// if the frames are sharing the same rotation.
        /// </summary>
        /// <returns></returns>
        private bool CheckRotation()
        {
            // Get the rotation stored in the camera view
            Vector3 Position;
            // Position and Scale are needed only as out arguments for Decompose.
            Vector3 Scale;
            
            //Pull out the Quaternion rotation data type, discarding the Position and Scale
            SceneState.View.Decompose(out Position, out rotation, out Scale);

            // Exact quaternion comparison: any change at all, however small, counts as a rotation.
            return (rotation != lastRotation);
        }

        #endregion Private Members
    }
}
