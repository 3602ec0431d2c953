#version 130
// Full-frame quad: clip-space position and texture coordinate passed through.
in vec4 POSITION0;
in vec2 TEXCOORD0;
uniform vec4 posFixup;
out vec2 texCoord;

void main()
{
    gl_Position = POSITION0;
    texCoord = TEXCOORD0;
#include PositionFixup.glsl
}
