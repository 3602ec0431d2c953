// Radial blur: averages SAMPLES taps of the frame on the line from the pixel toward the screen
// centre, spread by radialBlurScaleFactor.
#extension GL_ARB_shading_language_420pack : require
layout(binding = 0) uniform sampler2D Frame;
uniform vec4 radialBlurScaleFactor;
in vec2 texCoord;

void main()
{
    vec2 towardCentre = (vec2(0.5) - texCoord) * radialBlurScaleFactor.x;
    vec4 color = vec4(0.0);
    for (int i = 0; i < SAMPLES; i++)
        color += texture(Frame, texCoord + towardCentre * (float(i) / float(SAMPLES)));
    gl_FragColor = color / float(SAMPLES);
}
