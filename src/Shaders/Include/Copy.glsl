#version 130
#extension GL_ARB_shading_language_420pack : require
// Copies the frame on texture unit 0.
layout(binding = 0) uniform sampler2D Frame;
in vec2 texCoord;

void main()
{
    gl_FragColor = texture(Frame, texCoord);
}
