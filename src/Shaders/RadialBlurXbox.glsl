// Radial blur effect: RadialBlurX<N> blurs outward from the screen centre with N taps; NoBlur copies
// the frame. Unit 0 holds the frame.
#parameter float radialBlurScaleFactor
#parameter float2 windowSize

#vertex QuadVS
#include Include/Quad.glsl
#pixel CopyPS
#include Include/Copy.glsl

#pixel RadialBlurX2PS
#version 130
#define SAMPLES 2
#include Include/RadialBlur.glsl
#pixel RadialBlurX4PS
#version 130
#define SAMPLES 4
#include Include/RadialBlur.glsl
#pixel RadialBlurX6PS
#version 130
#define SAMPLES 6
#include Include/RadialBlur.glsl
#pixel RadialBlurX8PS
#version 130
#define SAMPLES 8
#include Include/RadialBlur.glsl
#pixel RadialBlurX10PS
#version 130
#define SAMPLES 10
#include Include/RadialBlur.glsl
#pixel RadialBlurX12PS
#version 130
#define SAMPLES 12
#include Include/RadialBlur.glsl

#technique RadialBlurX2 QuadVS RadialBlurX2PS
#technique RadialBlurX4 QuadVS RadialBlurX4PS
#technique RadialBlurX6 QuadVS RadialBlurX6PS
#technique RadialBlurX8 QuadVS RadialBlurX8PS
#technique RadialBlurX10 QuadVS RadialBlurX10PS
#technique RadialBlurX12 QuadVS RadialBlurX12PS
#technique NoBlur QuadVS CopyPS
