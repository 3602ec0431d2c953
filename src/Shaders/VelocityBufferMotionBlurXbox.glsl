// Velocity buffer motion blur effect: VelocityBuffer draws each mesh's screen-space movement since
// the last frame into the velocity buffer; VelocityBufferMotionBlur<N> blurs the frame (unit 0)
// along the velocities (units 1 and 2) with N taps; NoVelocityBufferMotionBlur copies the frame.
#parameter float4x4 g_matWorld
#parameter float4x4 g_matView
#parameter float4x4 g_matProj
#parameter float4x4 g_matPrevWorldViewProj
#parameter float2 g_vSourceDimensions
#parameter float PixelBlurConst

#vertex VelocityVS
#version 130
in vec4 POSITION0;
uniform vec4 g_matWorld[4];
uniform vec4 g_matView[4];
uniform vec4 g_matProj[4];
uniform vec4 g_matPrevWorldViewProj[4];
uniform vec4 posFixup;
out vec4 current;
out vec4 previous;

void main()
{
    current = POSITION0 * mat4(g_matWorld[0], g_matWorld[1], g_matWorld[2], g_matWorld[3]) * mat4(g_matView[0], g_matView[1], g_matView[2], g_matView[3])
        * mat4(g_matProj[0], g_matProj[1], g_matProj[2], g_matProj[3]);
    previous = POSITION0 * mat4(g_matPrevWorldViewProj[0], g_matPrevWorldViewProj[1], g_matPrevWorldViewProj[2], g_matPrevWorldViewProj[3]);
    gl_Position = current;
#include Include/PositionFixup.glsl
}

#pixel VelocityPS
#version 130
in vec4 current;
in vec4 previous;

void main()
{
    // The movement in texture units: from last frame's position to this one's.
    gl_FragColor = vec4((current.xy / current.w - previous.xy / previous.w) * vec2(0.5, -0.5), 0.0, 1.0);
}

#vertex QuadVS
#include Include/Quad.glsl
#pixel CopyPS
#include Include/Copy.glsl

#pixel VelocityBufferMotionBlur6PS
#version 130
#define SAMPLES 6
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur8PS
#version 130
#define SAMPLES 8
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur10PS
#version 130
#define SAMPLES 10
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur12PS
#version 130
#define SAMPLES 12
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur14PS
#version 130
#define SAMPLES 14
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur16PS
#version 130
#define SAMPLES 16
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur18PS
#version 130
#define SAMPLES 18
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur20PS
#version 130
#define SAMPLES 20
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur22PS
#version 130
#define SAMPLES 22
#include Include/VelocityBufferMotionBlur.glsl
#pixel VelocityBufferMotionBlur24PS
#version 130
#define SAMPLES 24
#include Include/VelocityBufferMotionBlur.glsl

#technique VelocityBuffer VelocityVS VelocityPS
#technique VelocityBufferMotionBlur6 QuadVS VelocityBufferMotionBlur6PS
#technique VelocityBufferMotionBlur8 QuadVS VelocityBufferMotionBlur8PS
#technique VelocityBufferMotionBlur10 QuadVS VelocityBufferMotionBlur10PS
#technique VelocityBufferMotionBlur12 QuadVS VelocityBufferMotionBlur12PS
#technique VelocityBufferMotionBlur14 QuadVS VelocityBufferMotionBlur14PS
#technique VelocityBufferMotionBlur16 QuadVS VelocityBufferMotionBlur16PS
#technique VelocityBufferMotionBlur18 QuadVS VelocityBufferMotionBlur18PS
#technique VelocityBufferMotionBlur20 QuadVS VelocityBufferMotionBlur20PS
#technique VelocityBufferMotionBlur22 QuadVS VelocityBufferMotionBlur22PS
#technique VelocityBufferMotionBlur24 QuadVS VelocityBufferMotionBlur24PS
#technique NoVelocityBufferMotionBlur QuadVS CopyPS
