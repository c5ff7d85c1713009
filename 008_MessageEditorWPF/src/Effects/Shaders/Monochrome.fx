// Source of Monochrome.ps (PvPixelShaderMonochrome), the look of a one-colour sign: each pixel's
// brightness shown in FilterColor. Compile on Windows with: fxc /T ps_2_0 /E main /Fo Monochrome.ps Monochrome.fx
sampler2D Input : register(s0);
float4 FilterColor : register(c0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    float brightness = dot(color.rgb, float3(0.299, 0.587, 0.114));
    return float4(brightness * FilterColor.rgb, color.a);
}
