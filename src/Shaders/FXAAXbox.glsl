// FXAA effect: FXAA is the console form of FXAA 3 (a 2x2 luma neighbourhood, an edge test, and a
// blend of taps along the edge); Standard copies the frame. Both draw SpriteBatch's vertices.
// Unit 0 holds the frame.
#parameter float4x4 World
#parameter float4x4 View
#parameter float4x4 Projection
#parameter float2 InverseViewportSize
#parameter float4 ConsoleSharpness
#parameter float4 ConsoleOpt1
#parameter float4 ConsoleOpt2
#parameter float SubPixelAliasingRemoval
#parameter float EdgeThreshold
#parameter float EdgeThresholdMin
#parameter float ConsoleEdgeSharpness
#parameter float ConsoleEdgeThreshold
#parameter float ConsoleEdgeThresholdMin

#vertex SpriteVS
#version 130
in vec4 POSITION0;
in vec4 COLOR0;
in vec2 TEXCOORD0;
uniform vec4 World[4];
uniform vec4 View[4];
uniform vec4 Projection[4];
uniform vec4 posFixup;
out vec2 texCoord;

void main()
{
    gl_Position = POSITION0 * mat4(World[0], World[1], World[2], World[3]) * mat4(View[0], View[1], View[2], View[3])
        * mat4(Projection[0], Projection[1], Projection[2], Projection[3]);
    texCoord = TEXCOORD0;
#include Include/PositionFixup.glsl
}

#pixel FXAAPS
#version 130
#extension GL_ARB_shading_language_420pack : require
layout(binding = 0) uniform sampler2D Frame;
uniform vec4 ConsoleSharpness;
uniform vec4 ConsoleOpt1;
uniform vec4 ConsoleOpt2;
uniform vec4 SubPixelAliasingRemoval;
uniform vec4 EdgeThreshold;
uniform vec4 EdgeThresholdMin;
uniform vec4 ConsoleEdgeSharpness;
uniform vec4 ConsoleEdgeThreshold;
uniform vec4 ConsoleEdgeThresholdMin;
in vec2 texCoord;

float Luma(vec4 color)
{
    return dot(color.rgb, vec3(0.299, 0.587, 0.114));
}

void main()
{
    // The 2x2 neighbourhood around the pixel, ConsoleSharpness (about half a pixel) away.
    vec4 northWest = texture(Frame, texCoord + ConsoleSharpness.xy);
    vec4 southWest = texture(Frame, texCoord + ConsoleSharpness.xw);
    vec4 northEast = texture(Frame, texCoord + ConsoleSharpness.zy);
    vec4 southEast = texture(Frame, texCoord + ConsoleSharpness.zw);
    vec4 middle = texture(Frame, texCoord);
    float lumaNw = Luma(northWest), lumaSw = Luma(southWest), lumaNe = Luma(northEast), lumaSe = Luma(southEast);
    float lumaMin = min(Luma(middle), min(min(lumaNw, lumaSw), min(lumaNe, lumaSe)));
    float lumaMax = max(Luma(middle), max(max(lumaNw, lumaSw), max(lumaNe, lumaSe)));

    // Too little local contrast: no edge here.
    float threshold = max(max(EdgeThresholdMin.x, lumaMax * EdgeThreshold.x), max(ConsoleEdgeThresholdMin.x, lumaMax * ConsoleEdgeThreshold.x));
    if (lumaMax - lumaMin < threshold)
    {
        gl_FragColor = middle;
        return;
    }

    // The direction along the edge, across the luma gradient.
    vec2 direction = vec2((lumaSw + lumaSe) - (lumaNw + lumaNe), (lumaNw + lumaSw) - (lumaNe + lumaSe));
    direction = normalize(direction + vec2(1e-6));
    vec4 near = 0.5 * (texture(Frame, texCoord - direction * ConsoleOpt1.zw) + texture(Frame, texCoord + direction * ConsoleOpt1.zw));

    // Further taps, reaching further the closer the edge is to horizontal or vertical.
    vec2 sharpened = clamp(direction / (min(abs(direction.x), abs(direction.y)) * ConsoleEdgeSharpness.x), -2.0, 2.0);
    vec4 far = 0.5 * (near + 0.5 * (texture(Frame, texCoord + sharpened * ConsoleOpt2.zw) + texture(Frame, texCoord + sharpened * ConsoleOpt2.xy)));
    vec4 blend = (Luma(far) < lumaMin || Luma(far) > lumaMax) ? near : far;

    // Sub-pixel aliasing: lean toward the neighbourhood's mean where the pixel stands out of it.
    vec4 mean = 0.25 * (northWest + southWest + northEast + southEast);
    float standsOut = clamp(abs(Luma(mean) - Luma(middle)) / (lumaMax - lumaMin), 0.0, 1.0);
    gl_FragColor = mix(blend, mean, standsOut * standsOut * SubPixelAliasingRemoval.x);
}

#pixel CopyPS
#include Include/Copy.glsl

#technique FXAA SpriteVS FXAAPS
#technique Standard SpriteVS CopyPS
