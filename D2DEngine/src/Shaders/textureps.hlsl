// Pixel shader of the 3D compose pass (D3D11Context). settings = (opacity, target is straight
// alpha, texture needs premultiplying, copy mode); crop = kept texture range (x0, y0, x1, y1);
// cropFeather = the fade width inside each crop edge, in texture units.
cbuffer PixelBuffer : register(b0)
{
    float4 settings;
    float4 crop;
    float4 cropFeather;
};

Texture2D shaderTexture : register(t0);
SamplerState sampleType : register(s0);

struct PixelInput
{
    float4 position : SV_POSITION;
    float2 tex : TEXCOORD0;
};

float edge(float v, float lo, float hi, float featherLo, float featherHi)
{
    if (v < lo || v > hi)
        return 0.0f;
    float a = 1.0f;
    if (featherLo > 0.0f)
        a = min(a, saturate((v - lo) / featherLo));
    if (featherHi > 0.0f)
        a = min(a, saturate((hi - v) / featherHi));
    return a;
}

float4 TexturePixelShader(PixelInput input) : SV_TARGET
{
    float4 c = shaderTexture.Sample(sampleType, input.tex);

    // A straight-alpha texture is premultiplied first, so everything below works premultiplied.
    if (settings.z > 0.5f)
        c.rgb *= c.a;

    float k = settings.x;
    k *= edge(input.tex.x, crop.x, crop.z, cropFeather.x, cropFeather.z);
    k *= edge(input.tex.y, crop.y, crop.w, cropFeather.y, cropFeather.w);
    c *= k;

    // Copy mode writes the premultiplied pixel unchanged; a straight-alpha target gets the
    // colour divided back out of alpha.
    if (settings.w < 0.5f && settings.y > 0.5f && c.a > 0.0f)
        c.rgb /= c.a;

    return c;
}
