// Camera motion blur: rebuilds the pixel's position from its depth, projects it with last frame's
// view-projection, and averages SAMPLES taps of the frame along the way back, scaled by Intensity.
#extension GL_ARB_shading_language_420pack : require
layout(binding = 0) uniform sampler2D Frame;
layout(binding = 1) uniform sampler2D Depth;
uniform vec4 g_ViewProjectionInverseMatrix[4];
uniform vec4 g_PreviousViewProjectionMatrix[4];
uniform vec4 Intensity;
in vec2 texCoord;

void main()
{
    vec4 current = vec4(texCoord.x * 2.0 - 1.0, 1.0 - texCoord.y * 2.0, texture(Depth, texCoord).r, 1.0);
    vec4 world = current * mat4(g_ViewProjectionInverseMatrix[0], g_ViewProjectionInverseMatrix[1], g_ViewProjectionInverseMatrix[2], g_ViewProjectionInverseMatrix[3]);
    vec4 previous = (world / world.w) * mat4(g_PreviousViewProjectionMatrix[0], g_PreviousViewProjectionMatrix[1], g_PreviousViewProjectionMatrix[2], g_PreviousViewProjectionMatrix[3]);

    // No previous frame (an all-zero matrix) leaves the pixel where it is.
    vec2 velocity = previous.w > 0.0 ? (previous.xy / previous.w - current.xy) * vec2(0.5, -0.5) * Intensity.x : vec2(0.0);
    vec4 color = vec4(0.0);
    for (int i = 0; i < SAMPLES; i++)
        color += texture(Frame, texCoord + velocity * (float(i) / float(SAMPLES - 1)));
    gl_FragColor = color / float(SAMPLES);
}
