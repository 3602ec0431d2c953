/*
 * Exposes FXAA settings as serialized editor properties and keeps an FXAAPostProcessor in step
 * with them. OnInitialize loads "FXAAXbox" through the parent entity's ShaderContent, creates the
 * processor and registers it. Removal from the parent unregisters it. Each update copies any
 * differing value across. The processor's setters clamp N to 0.33–0.5, SubPixelAliasingRemoval to
 * 0–1, EdgeTheshold to 0.063–0.333 and ConsoleEdgeSharpness to 2–8. A component value outside
 * those ranges therefore never compares equal and is written again on every update: 0.05 stays
 * 0.05 here while the processor holds 0.063.
 */
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Components;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Editor;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Serialization;

#pragma warning disable 1591   // ignore XML comments warning

namespace AlreLin.SBPostProcessors
{
    [Serializable]
    public class FXAAComponent : BaseComponentAutoSerialization<ISceneEntity>
    {
        private Effect fxaaEffect;

        /// <summary>
        /// Null until OnInitialize runs. OnUpdate and OnRemovedFromParentObject both dereference
        /// it.
        /// </summary>
        public FXAAPostProcessor FXAAPostProcessor;
        


        /// <summary>
        /// The constructor does not set this, so it starts false and the processor draws its
        /// "Standard" technique until it is enabled.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.Checkbox,
            Description = "Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The processor sends this divided by the viewport size. At width 1280, 0.4 becomes
        /// 0.0003125 in ConsoleSharpness.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Sub-pixel AA quality",
            ToolTipText = "This effects sub-pixel AA quality and inversely sharpness. \n" +
            "Where N ranges between, \n" +
            "N = 0.50 (default) \n" +
            "N = 0.33 (sharper)")]
         [EditorNumberPadOptions(2, 0.33, 0.50, 0.01)]
        public float N { get; set; }

        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Sub-pixel aliasing removal",
            ToolTipText = "This can effect sharpness. \n" +
            "1.00 - upper limit (softer) \n" +
            "0.75 - default amount of filtering \n" +
            "0.50 - lower limit (sharper, less sub-pixel aliasing removal) \n" +
            "0.25 - almost off \n" +
             "0.00 - completely off")]
        [EditorNumberPadOptions(2, 0, 1, 0.25)]
        public float SubPixelAliasingRemoval { get; set; }

        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Edge Threshold",
            ToolTipText = "The minimum amount of local contrast required to apply algorithm. \n" +
            "0.333 - too little (faster) \n" +
            "0.250 - low quality \n" +
            "0.166 - default \n" +
            "0.125 - high quality \n" +
            "0.063 - overkill (slower)")]
        [EditorNumberPadOptions(3, 0.063, 0.333, 0.01)]
        public float EdgeTheshold { get; set; }

        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Edge Sharpness",
            ToolTipText = "8.0 is sharper (default!!!) \n" +
            "4.0 is softer \n" +
            "2.0 is really soft (good only for vector graphics inputs)")]
        [EditorNumberPadOptions(1, 2, 8, 0.1)]
        public float ConsoleEdgeSharpness { get; set; }

        /// <summary>
        /// This is the only value the processor stores without clamping, so any number set here
        /// reaches the shader unchanged.
        /// </summary>
        [SerializeMember]
        [EditorProperty(ControlType = ControlType.NumberPad,
            Description = "Console Edge Threshold",
            ToolTipText = "0.125 leaves less aliasing, but is softer (default!!!) \n" +
            "0.25 leaves more aliasing, and is sharper")]
        [EditorNumberPadOptions(2, 0.01, 1, 0.01)]
        public float ConsoleEdgeThreshold { get; set; }

        /// <summary>
        /// The defaults all lie inside the processor's clamp ranges, so the first update copies
        /// them exactly.
        /// </summary>
        public FXAAComponent()
        {
            N = 0.4f;
            SubPixelAliasingRemoval = 0.75f;
            EdgeTheshold = 0.166f;
            ConsoleEdgeSharpness = 8;
            ConsoleEdgeThreshold = 0.125f;
        }

       

        public override void OnInitialize()
        {
            base.OnInitialize();

            try
            {
                // Any failure, whether in the cast or the load, is rethrown as
                // InvalidCastException with the original exception kept as the inner one.
                fxaaEffect = ((WELRORIOPostProcessorsEntity)ParentObject).ShaderContent.Load<Effect>("FXAAXbox");
            }
            catch (System.Exception ex)
            {
                throw new InvalidCastException("ParentObject must be of type WELRORIOPostProcessorEntity.", ex);
            }

            FXAAPostProcessor = new FXAAPostProcessor(fxaaEffect);
            SceneInterface.ActiveSceneInterface.PostProcessManager.AddPostProcessor(FXAAPostProcessor);
        }

        public override void OnRemovedFromParentObject()
        {
            base.OnRemovedFromParentObject();
            SceneInterface.ActiveSceneInterface.PostProcessManager.RemovePostProcessor(FXAAPostProcessor);
        }

        public override void OnUpdate(GameTime gametime)
        {
            base.OnUpdate(gametime);


            // The processor's getters return the clamped stored values, which is why out-of-range
            // component values keep failing these comparisons.
            if (FXAAPostProcessor.Enabled != Enabled)
            {
                FXAAPostProcessor.Enabled = Enabled;
            }

            if (FXAAPostProcessor.N != N)
            {
                FXAAPostProcessor.N = N;
            }

            if (FXAAPostProcessor.SubPixelAliasingRemoval != SubPixelAliasingRemoval)
            {
                FXAAPostProcessor.SubPixelAliasingRemoval = SubPixelAliasingRemoval;
            }

            if (FXAAPostProcessor.EdgeTheshold != EdgeTheshold)
            {
                FXAAPostProcessor.EdgeTheshold = EdgeTheshold;
            }

            if (FXAAPostProcessor.ConsoleEdgeSharpness != ConsoleEdgeSharpness)
            {
                FXAAPostProcessor.ConsoleEdgeSharpness = ConsoleEdgeSharpness;
            }

            if (FXAAPostProcessor.ConsoleEdgeThreshold != ConsoleEdgeThreshold)
            {
                FXAAPostProcessor.ConsoleEdgeThreshold = ConsoleEdgeThreshold;
            }
        }


    }
}
