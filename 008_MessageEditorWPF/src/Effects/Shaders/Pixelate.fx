// Source of Pixelate.ps (PvShaderPixelate): shows the design at the sign's own resolution
// (OriginalWidth x OriginalHeight), each sign pixel a flat cell sampled at its centre.
// Compile on Windows with: fxc /T ps_2_0 /E main /Fo Pixelate.ps Pixelate.fx
sampler2D Input : register(s0);
float OriginalWidth : register(c0);
float OriginalHeight : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float2 size = float2(OriginalWidth, OriginalHeight);
    return tex2D(Input, (floor(uv * size) + 0.5) / size);
}
