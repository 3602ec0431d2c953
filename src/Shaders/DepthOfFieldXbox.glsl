// Depth of field effect: CinematicDOFPS<N> blurs what lies outside the in-focus range with N
// taps; DisabledDOF copies the frame. Unit 0 holds the frame, unit 1 the depth (0..1 of g_fFarClip).
#parameter float2 g_vFilterTaps[12]
#parameter float g_fFocalDistance
#parameter float g_fFocalWidth
#parameter float g_fFarClip

#vertex QuadVS
#include Include/Quad.glsl
#pixel CopyPS
#include Include/Copy.glsl

#pixel DepthOfField8PS
#version 130
#define SAMPLES 8
#include Include/DepthOfField.glsl
#pixel DepthOfField10PS
#version 130
#define SAMPLES 10
#include Include/DepthOfField.glsl
#pixel DepthOfField12PS
#version 130
#define SAMPLES 12
#include Include/DepthOfField.glsl

#technique CinematicDOFPS8 QuadVS DepthOfField8PS
#technique CinematicDOFPS10 QuadVS DepthOfField10PS
#technique CinematicDOFPS12 QuadVS DepthOfField12PS
#technique DisabledDOF QuadVS CopyPS
