// Source of VirtualPixels.ps (PvPixelShaderVirtualPixels): a virtual-pixel sign shows the large
// image (ImageToCorrect, LargeWidth x LargeHeight) on LEDs at SmallWidth x SmallHeight; each output
// pixel is the mean of the large image's pixels that fall on its LED cell, over Input's alpha.
// Compile on Windows with: fxc /T ps_2_0 /E main /Fo VirtualPixels.ps VirtualPixels.fx
sampler2D Input : register(s0);
sampler2D ImageToCorrect : register(s1);
float SmallWidth : register(c0);
float SmallHeight : register(c1);
float LargeWidth : register(c2);
float LargeHeight : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float2 cell = (floor(uv * float2(SmallWidth, SmallHeight)) + 0.5) / float2(SmallWidth, SmallHeight);
    float2 offset = 0.5 / float2(LargeWidth, LargeHeight);
    float4 color = (tex2D(ImageToCorrect, cell + float2(-offset.x, -offset.y)) + tex2D(ImageToCorrect, cell + float2(offset.x, -offset.y))
        + tex2D(ImageToCorrect, cell + float2(-offset.x, offset.y)) + tex2D(ImageToCorrect, cell + float2(offset.x, offset.y))) / 4;
    return color * tex2D(Input, uv).a;
}
