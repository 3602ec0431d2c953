// Camera motion blur effect: CameraMotionBlur<N> blurs each pixel along the screen motion that the
// camera's turn gives it, with N taps; NoCameraMotionBlur copies the frame. Unit 0 holds the frame,
// unit 1 the depth.
#parameter float4x4 g_ViewProjectionInverseMatrix
#parameter float4x4 g_PreviousViewProjectionMatrix
#parameter float2 g_vSourceDimensions
#parameter float2 g_vDestinationDimensions
#parameter float Intensity

#vertex QuadVS
#include Include/Quad.glsl
#pixel CopyPS
#include Include/Copy.glsl

#pixel CameraMotionBlur4PS
#version 130
#define SAMPLES 4
#include Include/CameraMotionBlur.glsl
#pixel CameraMotionBlur6PS
#version 130
#define SAMPLES 6
#include Include/CameraMotionBlur.glsl
#pixel CameraMotionBlur8PS
#version 130
#define SAMPLES 8
#include Include/CameraMotionBlur.glsl
#pixel CameraMotionBlur10PS
#version 130
#define SAMPLES 10
#include Include/CameraMotionBlur.glsl
#pixel CameraMotionBlur12PS
#version 130
#define SAMPLES 12
#include Include/CameraMotionBlur.glsl
#pixel CameraMotionBlur14PS
#version 130
#define SAMPLES 14
#include Include/CameraMotionBlur.glsl

#technique CameraMotionBlur4 QuadVS CameraMotionBlur4PS
#technique CameraMotionBlur6 QuadVS CameraMotionBlur6PS
#technique CameraMotionBlur8 QuadVS CameraMotionBlur8PS
#technique CameraMotionBlur10 QuadVS CameraMotionBlur10PS
#technique CameraMotionBlur12 QuadVS CameraMotionBlur12PS
#technique CameraMotionBlur14 QuadVS CameraMotionBlur14PS
#technique NoCameraMotionBlur QuadVS CopyPS
