/** FXAA 3 AntiAliasing Filter
 * 
 * Using a pixel shader look for high contrast edges in the image, blur them to smooth them out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;


namespace AlreLin.SBPostProcessors
{
    /// <summary>
    /// FXAA  post processor
    /// </summary>
    public class FXAAPostProcessor : BaseRenderTargetPostProcessor
    {
        #region Constants

        private const float MainImageDepth = 0.9f;
        private const float ThingsInFrontDepth = 0.5f;

        /// <summary>
        /// Both minimum thresholds are always sent to the shader as zero.
        /// </summary>
        private const float EDGE_THESHOLD_MIN = 0.0f;
        private const float CONSOLE_EDGE_THRESHOLD_MIN = 0.0f;

        #endregion

        #region Member Variables

        private Effect fxaaEffect;
        private SpriteBatch spriteBatch;

        private float n = 0.4f;
        private float subPixelAliasingRemoval = 0.75f;
        private float edgeTheshold = 0.166f;
        private float consoleEdgeSharpness = 8.0f;
        private float consoleEdgeThreshold = 0.125f;

        #endregion

        #region Properties

        public bool Enabled { get; set; }

        /// <summary>
        /// Sub pixel AA quality and inversely sharpness
        /// N ranges from 0.33 to 0.5
        /// 
        /// N = 0.50f; (default)
        /// N = 0.33f; (sharper)
        /// </summary>
        public float N
        {
            get { return n; }
            set
            {
                // Clamped to 0.33–0.5. For example, 0.6 stores 0.5 and 0.2 stores 0.33.
                if(value > 0.5f)
                {
                    n = 0.5f;
                }
                else if(value < 0.33f)
                {
                    n = 0.33f;
                }
                else
                {
                    n = value;
                }
            }
        }

        /// <summary>
        /// 1.00 - upper limit (softer) 
        /// 0.75 - default amount of filtering
        /// 0.50 - lower limit (sharper, less sub-pixel aliasing removal)
        /// 0.25 - almost off
        /// 0.00 - completely off
        /// 
        /// </summary>
        public float SubPixelAliasingRemoval
        {
            get { return subPixelAliasingRemoval; }
            set
            {
                // Clamped to 0–1.
                if(value > 1.0f)
                {
                    subPixelAliasingRemoval = 1.0f;
                }
                else if(value < 0.0f)
                {
                    subPixelAliasingRemoval = 0.0f;
                }
                else
                {
                    subPixelAliasingRemoval = value;
                }
            }
        }

        /// <summary>
        /// The minimum amount of local contrast required to apply algorithm.
        /// 0.333 - too little (faster)
        /// 0.250 - low quality
        /// 0.166 - default
        /// 0.125 - high quality 
        /// 0.063 - overkill (slower)
        /// </summary>
        public float EdgeTheshold
        {
            get { return edgeTheshold; }
            set
            {
                // Clamped to 0.063–0.333.
                if(value > 0.333f)
                {
                    edgeTheshold = 0.333f;
                }
                else if(value < 0.063f)
                {
                    edgeTheshold = 0.063f;
                }
                else
                {
                    edgeTheshold = value;
                }
            }
        }

        /// <summary>
        /// Edge Sharpness
        /// 8.0 is sharper (default!!!)
        /// 4.0 is softer
        /// 2.0 is really soft (good only for vector graphics inputs)
        /// </summary>
        public float ConsoleEdgeSharpness
        {
            get { return consoleEdgeSharpness; }
            set
            {
                // Clamped to 2–8.
                if(value > 8.0f)
                {
                    consoleEdgeSharpness = 8.0f;
                }
                else if(value < 2.0f)
                {
                    consoleEdgeSharpness = 2.0f;
                }
                else
                {
                    consoleEdgeSharpness = value;
                }
            }
        }

        /// <summary>
        /// 0.125 leaves less aliasing, but is softer (default!!!)
        /// 0.25 leaves more aliasing, and is sharper
        /// </summary>
        public float ConsoleEdgeThreshold
        {
            get { return consoleEdgeThreshold; }
            set
            {
                // No clamping is applied here.
                consoleEdgeThreshold = value;
            }
        }

        #endregion

        #region Constructor

        internal FXAAPostProcessor(Effect effect)
        {
            fxaaEffect = effect;
            // Unload disposes this batch, and EndFrameRendering recreates it if it is null.
            spriteBatch = new SpriteBatch(GraphicsDeviceManager.GraphicsDevice); 
        }

        #endregion

        #region Methods

        /// <summary>Not Used</summary>
        public override void ApplyPreferences(ISystemPreferences preferences)
        {
        }

        public override void Unload()
        {
            base.Unload();
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
            }

            spriteBatch = null;
        }

        public override void EndFrameRendering()
        {
            if(spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(GraphicsDeviceManager.GraphicsDevice);
            }
            // Read before base.EndFrameRendering restores the previous target.
            var render = ProcessorRenderTarget;

            base.EndFrameRendering();

            var viewport = GraphicsDeviceManager.GraphicsDevice.Viewport;

            // The view transform will take 3D world positions, and transform them into 3D positions as seen by
            // the camera. The projection transform then takes those points and transforms them into clip space.
            Matrix projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);

            // Because of WorldViewProj transform down below, we actually lose 0.5 pixel here, since we're in clip space
            // rather than viewport space. Therefore, we transform to clip space with -1 to 1 coordinates, then translate
            // by -0.5 pixels before scaling back up to 0 to 1 coordinates.
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

            fxaaEffect.Parameters["World"].SetValue(Matrix.Identity);
            fxaaEffect.Parameters["View"].SetValue(Matrix.Identity);
            // The orthographic matrix maps pixels to clip space with y pointing down. The
            // half-pixel shift aligns texel centres with pixel centres under Direct3D 9
            // rasterization rules.
            fxaaEffect.Parameters["Projection"].SetValue(halfPixelOffset * projection);

            fxaaEffect.Parameters["InverseViewportSize"].SetValue(new Vector2(1.0f / viewport.Width, 1.0f / viewport.Height));
            // Offsets are in texture units. With n at 0.4 and a width of 1280, x becomes
            // ±0.0003125.
            fxaaEffect.Parameters["ConsoleSharpness"].SetValue(new Vector4(-n / viewport.Width, -n / viewport.Height, n / viewport.Width, n / viewport.Height));
            fxaaEffect.Parameters["ConsoleOpt1"].SetValue(new Vector4(-2.0f / viewport.Width, -2.0f / viewport.Height, 2.0f / viewport.Width, 2.0f / viewport.Height));
            fxaaEffect.Parameters["ConsoleOpt2"].SetValue(new Vector4(8.0f / viewport.Width, 8.0f / viewport.Height, -4.0f / viewport.Width, -4.0f / viewport.Height));
            fxaaEffect.Parameters["SubPixelAliasingRemoval"].SetValue(subPixelAliasingRemoval);
            fxaaEffect.Parameters["EdgeThreshold"].SetValue(edgeTheshold);
            fxaaEffect.Parameters["EdgeThresholdMin"].SetValue(EDGE_THESHOLD_MIN);
            fxaaEffect.Parameters["ConsoleEdgeSharpness"].SetValue(consoleEdgeSharpness);
            fxaaEffect.Parameters["ConsoleEdgeThreshold"].SetValue(consoleEdgeThreshold); 
            fxaaEffect.Parameters["ConsoleEdgeThresholdMin"].SetValue(CONSOLE_EDGE_THRESHOLD_MIN);

            // When disabled, the Standard technique still draws the frame, so the output target is
            // always filled.
            fxaaEffect.CurrentTechnique = fxaaEffect.Techniques[Enabled ? "FXAA" : "Standard"];

            GraphicsDeviceManager.GraphicsDevice.Textures[0] = render;

            // Immediate mode makes the custom effect apply to this draw, using the texture bound
            // above.
            spriteBatch.Begin(SpriteSortMode.Immediate,
            BlendState.Opaque,
            SamplerState.LinearClamp,
            null,
            null, fxaaEffect);

            spriteBatch.Draw(render, new Rectangle(0, 0,
            PreviousViewport.Width,PreviousViewport.Height),
            Color.White);
            spriteBatch.End();
        }

        #endregion
    }
}
