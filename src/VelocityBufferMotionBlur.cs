using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;



namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// MotionBlur Post Processor that uses a velocity buffer
    /// </summary>
    public class VelocityBufferMotionBlur : BaseRenderTargetPostProcessor
    {
        #region Variables
        // Bounding Frustrum object that allows us to cull certain objects that are no on the screen.
        BoundingFrustum boundingFrustrum;

        // Using a Int variable rather than enum, There are not enough samples to worry about over flow
        // Using 6 - 24 Samples as a guide line
        // Probably could increase the samples after some more experimentation, However performance may drop heavily
        int motionBlurSamplesToApply;

        /// <summary>
        /// Techniques are looked up by name on this effect, so it must contain "VelocityBuffer",
        /// "NoVelocityBufferMotionBlur" and one "VelocityBufferMotionBlurN" per allowed sample
        /// count.
        /// </summary>
        readonly Effect velocityMotionBlurEffect;

        /// <summary>
        /// Stays null until MotionBlurSamplesToApply is set; EndFrameRendering indexes Techniques
        /// with it when enabled.
        /// </summary>
        string blurTechnique;

        /// <summary>
        /// Both targets are created at the frame buffer size of the first enabled frame after each
        /// Unload, and swap places every enabled frame.
        /// </summary>
        RenderTarget2D velocityBuffer, lastVelocityBuffer;

        /// <summary>
        /// Holds each mesh with the world-view-projection it had last frame; a mesh appears at most
        /// once when added through Add.
        /// </summary>
        readonly List<MeshWorld> meshBuffer = new List<MeshWorld>();
        #endregion

        /// <summary>
        /// Get or Set if the effect is activated
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// The scale of the blur
        /// </summary>
        public float BlurScale
        {
            get;
            set;
        }

        /// <summary>
        /// Get or Set the amount of samples to appy to the velocity Motion blur
        /// Samples must be between 6 and 24, and it must denote an even amount ex. 6,8,10,12...
        /// </summary>
        public int MotionBlurSamplesToApply
        {
            get { return motionBlurSamplesToApply; }
            set
            {
                // Accepts only 6, 8, 10 ... 24; an odd value such as 7 or anything outside the
                // range throws and leaves the old value in place.
                if ( value < 6 || value > 24 || ((value % 2) != 0) )
                    throw new InvalidOperationException("Samples must be between 6 and 24 and must be even. (6, 8, 10 etc...");

                // For example, 12 selects the technique "VelocityBufferMotionBlur12".
                motionBlurSamplesToApply = value;
                // Depending on the sample amount that we set, we will need to load the correct post process effect
                blurTechnique = "VelocityBufferMotionBlur" + motionBlurSamplesToApply;
            }
        }

        /// <summary>
        /// Constructor -> Requires that an Effect be passed in
        /// So if we notice shader errors then we can fix them to account for the error
        /// </summary>
        /// <param name="effect">Effect Object, preferably a Velocity Buffer Rendering Shader</param>
        internal VelocityBufferMotionBlur (Effect effect)
        {
            // The effect is kept as given; no technique is checked here, so a missing one fails
            // only when it is first looked up.
            velocityMotionBlurEffect = effect;
        }

        /// <summary>
        /// Add a mesh to the meshBuffer
        /// </summary>
        /// <param name="mesh">The mesh to render via the velocity buffer</param>
        public void Add ( RenderableMesh mesh )
        {
            // Does the mesh already exist?
            if ( MeshBufferContains( mesh ) )
                return;

            // The first stored matrix is the current one, so a newly added mesh shows no motion on
            // its first frame.
            meshBuffer.Add( new MeshWorld { Mesh = mesh, PrevWorld = mesh.World * SceneState.View * SceneState.Projection } );
        }

        /// <summary>
        /// Add a SceneObject to the meshBuffer
        /// </summary>
        /// <param name="sceneObject">Contains a ReadOnlyCollection of Meshes so we iterate through them and call Add on all of them</param>
        public void Add ( SceneObject sceneObject )
        {
            // Makes sure the meshBuffer doesn't contain the mesh coming in
            foreach ( RenderableMesh sceneObjectMesh in sceneObject.RenderableMeshes )
                if ( !MeshBufferContains( sceneObjectMesh ) )
                    meshBuffer.Add( new MeshWorld { Mesh = sceneObjectMesh, PrevWorld = sceneObjectMesh.World * SceneState.View * SceneState.Projection } );
        }

        /// <summary>
        /// Removes a mesh from the meshBuffer
        /// </summary>
        /// <param name="mesh">The mesh to remove</param>
        public void Remove ( RenderableMesh mesh )
        {
            // If the mesh isn't inside the buffer we can't remove it
            if ( !MeshBufferContains( mesh ) )
                return;

            // Get MeshWorld object containing mesh, then call remove on the mesh container
            meshBuffer.Remove( meshBuffer.First( meshWorld => meshWorld.Mesh == mesh ) );
        }

        /// <summary>
        /// Removes a sceneObject from the meshBuffer
        /// </summary>
        /// <param name="sceneObject">The sceneObject to remove</param>
        public void Remove ( SceneObject sceneObject )
        {
            // Call remove on all meshes contained in the sceneObject
            foreach ( RenderableMesh sceneObjectMesh in sceneObject.RenderableMeshes )
                if ( MeshBufferContains( sceneObjectMesh ) )
                    meshBuffer.Remove( meshBuffer.First( meshWorld => meshWorld.Mesh == sceneObjectMesh ) );
        }

        /// <summary>
        /// Asserts whether the mesh is already inside the meshBuffer object
        /// </summary>
        /// <param name="mesh">The mesh to find</param>
        /// <returns>If the mesh exists</returns>
        private bool MeshBufferContains ( RenderableMesh mesh )
        {
            // Linear scan by reference, so adding n meshes one by one costs O(n²) comparisons.
            for ( int i = 0; i < meshBuffer.Count; ++i )
            {
                if ( meshBuffer[i].Mesh == mesh )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Apply the preferences to this effect
        /// </summary>
        /// <param name="preferences"></param>
        public override void ApplyPreferences ( ISystemPreferences preferences )
        {
        }

        /// <summary>
        /// Clearing the buffer makes the next enabled frame refill it from every active scene mesh,
        /// and rebuild the velocity targets. The manager calls this whenever processors are added or
        /// removed.
        /// </summary>
        public override void Unload ( )
        {
            meshBuffer.Clear();
            if ( velocityBuffer != null )
            {
                velocityBuffer.Dispose();
                lastVelocityBuffer.Dispose();
            }
            velocityBuffer = lastVelocityBuffer = null;
            base.Unload();
        }

        /// <summary>
        /// Used for sorting tht meshes if needbe...
        /// Not needed for 360, sorts properly
        /// </summary>
        /// <param name="mesh1">The first mesh to compare</param>
        /// <param name="mesh2">The second mesh to compare</param>
        /// <returns>Return The position asserted from the camera to these objects, so which is the closest</returns>
        private int SortByDepth ( RenderableMesh mesh1, RenderableMesh mesh2 )
        {
            // Meshes with infinite bounds sort after all bounded meshes.
            if ( mesh1.SceneObject.InfiniteBounds && !mesh2.SceneObject.InfiniteBounds )
                return 1;
            if ( !mesh1.SceneObject.InfiniteBounds && mesh2.SceneObject.InfiniteBounds )
                return -1;

            float mesh1C, mesh2C;
            // This dots the object position with the camera position; it is not a distance along
            // the view direction.
            mesh1C = Vector3.Dot( mesh1.SceneObject.World.Translation, SceneState.ViewToWorld.Translation );
            mesh2C = Vector3.Dot( mesh2.SceneObject.World.Translation, SceneState.ViewToWorld.Translation );

            if ( mesh1C == mesh2C )
                return 0;

            // A larger dot product sorts first, so the order is by descending dot value.
            return mesh1C < mesh2C ? 1 : -1;
        }

        public override void EndFrameRendering()
        {
            // The source target must be read before the base call, which may restore or swap
            // targets.
            RenderTarget2D source = ProcessorRenderTarget;
            base.EndFrameRendering();

            if ( Enabled )
            {
                // IF mesh buffer Count = 0 then rebuild the MeshBuffer from active scene objects   
                if ( meshBuffer.Count == 0 )
                {
                    List<RenderableMesh> activeMeshes = new List<RenderableMesh>();
                    // The buffer is refilled only when it is completely empty, so meshes that
                    // enter the scene later are not picked up while any entry remains.
                    SceneInterface.ActiveSceneInterface.ObjectManager.FindFast( activeMeshes );
                    // once the mesh buffer is empty refil it
                    foreach ( RenderableMesh mesh in activeMeshes )
                        meshBuffer.Add( new MeshWorld() { Mesh = mesh, PrevWorld = mesh.World * SceneState.View * SceneState.Projection } );
                }

                // sort the meshes by Depth, Possibly Required By PC will order correctly with 360
                meshBuffer.Sort ( ( first, second ) =>
                            SortByDepth ( first.Mesh, second.Mesh ) );

                // Build the Render Targets if needed
                if ( velocityBuffer == null )
                {
                    // HalfVector2 holds a two-component screen-space velocity per pixel, with its
                    // own depth buffer for correct occlusion between meshes.
                    velocityBuffer = new RenderTarget2D ( GraphicsDeviceManager.GraphicsDevice, SceneState.FrameBuffers.Width, SceneState.FrameBuffers.Height, false, SurfaceFormat.HalfVector2, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents );
                    lastVelocityBuffer = new RenderTarget2D ( GraphicsDeviceManager.GraphicsDevice, SceneState.FrameBuffers.Width, SceneState.FrameBuffers.Height, false, SurfaceFormat.HalfVector2, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents );
                }

                // Set the Technique
                velocityMotionBlurEffect.CurrentTechnique = velocityMotionBlurEffect.Techniques["VelocityBuffer"];

                // Now Set The Render Target
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget ( velocityBuffer );

                // Clear the Render Target
                GraphicsDeviceManager.GraphicsDevice.Clear( Color.FromNonPremultiplied(0, 0, 255, 255) );

                // Set the BoundingFrustrum (Tells us what is inside the camera frustrum)
                boundingFrustrum = SceneState.ViewFrustum;

                // Render the velocity buffer
                for ( int i = meshBuffer.Count - 1; i >= 0; --i )
                {
                    // MeshWorld is a class, so updating PrevWorld below changes the stored entry
                    // in place.
                    MeshWorld meshWorld = meshBuffer[i];
                    // Previous matrix is passed before it is overwritten; the shader needs both
                    // old and new transforms to get velocity.
                    RenderMesh ( meshWorld.Mesh, meshWorld.PrevWorld,
                                velocityMotionBlurEffect, GraphicsDeviceManager.GraphicsDevice );

                    // Updated even for meshes culled in RenderMesh, so a mesh that re-enters view
                    // uses only one frame of motion.
                    meshWorld.PrevWorld = meshWorld.Mesh.World * SceneState.View * SceneState.Projection;
                }

                // Set the Render Target back to Screen
                GraphicsDeviceManager.GraphicsDevice.SetRenderTarget ( PreviousRenderTarget );

                // Apply in correct order for the MotionBlurr Shader
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = source;
                // Slot order must match the blur shader's samplers: 0 source, 1 current velocity,
                // 2 last velocity.
                GraphicsDeviceManager.GraphicsDevice.Textures[1] = velocityBuffer;
                GraphicsDeviceManager.GraphicsDevice.Textures[2] = lastVelocityBuffer;

                // Set the correct post process technique by pass count
                velocityMotionBlurEffect.CurrentTechnique = velocityMotionBlurEffect.Techniques[blurTechnique];

                // Lets the shader convert velocities to texel offsets for the source size.
                velocityMotionBlurEffect.Parameters["g_vSourceDimensions"].SetValue( new Vector2( source.Width, source.Height ) );
                velocityMotionBlurEffect.Parameters["PixelBlurConst"].SetValue( BlurScale );

                // Apply the command
                velocityMotionBlurEffect.CurrentTechnique.Passes[0].Apply();

                // Draw the Quad to the Full Screen
                FullFrameQuad.Render( GraphicsDeviceManager.GraphicsDevice, source.Width, source.Height );

                // Clean Everything Up
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = null;
                // Unbinding prevents the velocity targets from being bound as input while set as a
                // render target on a later frame.
                GraphicsDeviceManager.GraphicsDevice.Textures[1] = null;
                GraphicsDeviceManager.GraphicsDevice.Textures[2] = null;

                GraphicsDeviceManager.GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[1] = SamplerState.PointClamp;
                GraphicsDeviceManager.GraphicsDevice.SamplerStates[2] = SamplerState.PointClamp;

                // Swap the targets, so this frame's velocities are the next frame's last ones.
                RenderTarget2D swap = lastVelocityBuffer;
                lastVelocityBuffer = velocityBuffer;
                velocityBuffer = swap;
            }
            else
            {
                // Set the correct post process technique by pass count
                velocityMotionBlurEffect.CurrentTechnique = velocityMotionBlurEffect.Techniques["NoVelocityBufferMotionBlur"];

                // Set the source, must be done
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = source;

                // Apply the command
                velocityMotionBlurEffect.CurrentTechnique.Passes[0].Apply();

                // Draw the Quad to the Full Screen
                FullFrameQuad.Render( GraphicsDeviceManager.GraphicsDevice, source.Width, source.Height );

                // Clean the texture
                GraphicsDeviceManager.GraphicsDevice.Textures[0] = null;
            }


        }

        /// <summary>
        /// Renders a mesh, called by EndFrameRendering
        /// </summary>
        /// <param name="mesh">Mesh to render</param>
        /// <param name="prevWorldViewProj">Previous WorldViewProj befor transformation</param>
        /// <param name="effect">MotionBlurEffect</param>
        /// <param name="graphics">GraphicsDevice</param>
        void RenderMesh ( RenderableMesh mesh, Matrix prevWorldViewProj, Effect effect, GraphicsDevice graphics )
        {
            // Set the states
            for ( int i = 0; i < 8; ++i )
                graphics.SamplerStates[i] = SamplerState.PointClamp;

            // does our camera see it?
            bool intersects;
            // Culling uses the whole scene object's box, so every mesh of a visible object is
            // drawn.
            BoundingBox worldBoundingBox = mesh.SceneObject.WorldBoundingBox;
            // This is the framework's exact BoundingFrustum test; FastIntersects is a different
            // extension method.
            boundingFrustrum.Intersects( ref worldBoundingBox, out intersects );
            if ( !intersects )
                return;

            // Apply the Effects to the technique
            effect.Parameters["g_matWorld"].SetValue( mesh.World ); // World
            effect.Parameters["g_matView"].SetValue( SceneState.View ); // View
            effect.Parameters["g_matProj"].SetValue( SceneState.Projection ); // Projection
            effect.Parameters["g_matPrevWorldViewProj"].SetValue( prevWorldViewProj ); // Previous Matrix


            // Get the data from the mesh to help us render the correct object
            graphics.Indices = mesh.IndexBuffer;
            // VertexStreamOffset is needed when several meshes share one vertex buffer.
            graphics.SetVertexBuffer( mesh.VertexBuffer, mesh.VertexStreamOffset );

            // Perform the shader passes
            int effectCount = effect.CurrentTechnique.Passes.Count;
            // Each pass redraws the full mesh, so draw calls scale with passes times meshes.
            for ( int e = 0; e < effectCount; e++ )
            {
                // Get the pass and apply it
                EffectPass pass = effect.CurrentTechnique.Passes[e];
                pass.Apply();

                // Draw the mesh
                if ( mesh.IndexBuffer == null )
                    graphics.DrawPrimitives( mesh.PrimitiveType, mesh.ElementStart, mesh.PrimitiveCount ); // Index Buffer is null
                else
                    graphics.DrawIndexedPrimitives( mesh.PrimitiveType, mesh.VertexBase, 0, mesh.VertexCount, mesh.ElementStart, mesh.PrimitiveCount ); // Index Buffer was not null
            }
        }

        /// <summary>
        /// A little container to keep track of the old matrix for the object
        /// </summary>
        class MeshWorld
        {
            /// <summary>
            /// Compared by reference in MeshBufferContains and Remove.
            /// </summary>
            public RenderableMesh Mesh;
            public Matrix PrevWorld;
        }
    }

    /// <summary>
    /// Fast culling of objects that are not in view
    /// </summary>
    static class FrustumHelper
    {
        // Helper to find if on exact the frustrum is within our aabb frustrum
        public static Vector3 GetPositiveVertex ( this BoundingBox aabb, ref Vector3  normal )
        {
            // Starts from Max and swaps in Min on each axis whose normal component is
            // non-negative; a zero component picks Min.
            Vector3 corner = aabb.Max;

            if ( normal.X >= 0 )
                corner.X = aabb.Min.X;

            if ( normal.Y >= 0 )
                corner.Y = aabb.Min.Y;

            if ( normal.Z >= 0 )
                corner.Z = aabb.Min.Z;

            return corner;
        }

        // A method to use the positive vertex and asert if the object should be culled or not
        public static void FastIntersects ( this BoundingFrustum boundingfrustum, ref BoundingBox aabb, out bool intersects )
        {
            // Starts false so any early return below reports the box as outside.
            intersects = false;

            // Get the Plane
            Plane planeToCheck = boundingfrustum.Bottom;

            // opposite direction of the normal
            Vector3 reverseNormal = planeToCheck.Normal;
            // Every plane normal is negated before the corner test, the same way for all six
            // planes.
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;

            // Find the positive vertex
            Vector3 possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );

            // Plane D is -plane so we negate it
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;

            // Test the remaining 5 planes
            planeToCheck = boundingfrustum.Far;
            // Each plane repeats the same test; the first plane with the chosen corner outside
            // returns early.
            reverseNormal = planeToCheck.Normal;
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;
            possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;

            planeToCheck = boundingfrustum.Left;
            reverseNormal = planeToCheck.Normal;
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;
            possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;

            planeToCheck = boundingfrustum.Near;
            reverseNormal = planeToCheck.Normal;
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;
            possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;

            planeToCheck = boundingfrustum.Right;
            reverseNormal = planeToCheck.Normal;
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;
            possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;

            planeToCheck = boundingfrustum.Top;
            reverseNormal = planeToCheck.Normal;
            reverseNormal.X = -reverseNormal.X;
            reverseNormal.Y = -reverseNormal.Y;
            reverseNormal.Z = -reverseNormal.Z;
            possibleCorner = aabb.GetPositiveVertex( ref reverseNormal );
            if ( -planeToCheck.D + reverseNormal.X * possibleCorner.X + reverseNormal.Y * possibleCorner.Y + reverseNormal.Z * possibleCorner.Z < 0 )
                return;


            // Reached only when no plane rejected the box.
            intersects = true;
        }


    }
}
