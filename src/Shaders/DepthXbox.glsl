// Depth map effect: Depth writes each surface's distance from the camera over FarClip into the
// Single-format depth map; Color copies the frame through a full-frame quad.
#parameter float4x4 World
#parameter float4x4 View
#parameter float4x4 Projection
#parameter float FarClip

#vertex DepthVS
#version 130
in vec4 POSITION0;
uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;
out vec3 viewPosition;

void main()
{
    vec4 position = POSITION0 * mat4(World[0], World[1], World[2], World[3]) * mat4(View[0], View[1], View[2], View[3]);
    viewPosition = position.xyz;
    gl_Position = position * mat4(Projection[0], Projection[1], Projection[2], Projection[3]);
#include Include/PositionFixup.glsl
}

#pixel DepthPS
#version 130
uniform vec4 FarClip;
in vec3 viewPosition;

void main()
{
    gl_FragColor = vec4(length(viewPosition) / FarClip.x, 0.0, 0.0, 1.0);
}

#vertex QuadVS
#include Include/Quad.glsl
#pixel CopyPS
#include Include/Copy.glsl

#technique Depth DepthVS DepthPS
#technique Color QuadVS CopyPS
