// Velocity buffer motion blur: averages SAMPLES taps of the frame along the pixel's movement, read
// from this and last frame's velocity buffers and scaled by PixelBlurConst.
#extension GL_ARB_shading_language_420pack : require
layout(binding = 0) uniform sampler2D Frame;
layout(binding = 1) uniform sampler2D Velocity;
layout(binding = 2) uniform sampler2D LastVelocity;
uniform vec4 PixelBlurConst;
in vec2 texCoord;

void main()
{
    vec2 velocity = 0.5 * (texture(Velocity, texCoord).rg + texture(LastVelocity, texCoord).rg) * PixelBlurConst.x;
    vec4 color = vec4(0.0);
    for (int i = 0; i < SAMPLES; i++)
        color += texture(Frame, texCoord + velocity * (float(i) / float(SAMPLES - 1) - 0.5));
    gl_FragColor = color / float(SAMPLES);
}
