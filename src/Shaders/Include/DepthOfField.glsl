// Depth of field: averages SAMPLES taps of the frame, spread by how far the pixel's distance lies
// outside the in-focus range; inside it the pixel is unchanged.
#extension GL_ARB_shading_language_420pack : require
layout(binding = 0) uniform sampler2D Frame;
layout(binding = 1) uniform sampler2D Depth;
uniform vec4 g_vFilterTaps[12];
uniform vec4 g_fFocalDistance;
uniform vec4 g_fFocalWidth;
uniform vec4 g_fFarClip;
in vec2 texCoord;

// Tap offsets are at most half a pixel; fully out of focus they reach this many times further.
const float MaxSpread = 16.0;

void main()
{
    float outside = abs(texture(Depth, texCoord).r * g_fFarClip.x - g_fFocalDistance.x) - g_fFocalWidth.x;
    if (outside <= 0.0)
    {
        gl_FragColor = texture(Frame, texCoord);
        return;
    }

    float spread = MaxSpread * min(outside / g_fFocalWidth.x, 1.0);
    vec4 color = vec4(0.0);
    for (int i = 0; i < SAMPLES; i++)
        color += texture(Frame, texCoord + g_vFilterTaps[i].xy * spread);
    gl_FragColor = color / float(SAMPLES);
}
