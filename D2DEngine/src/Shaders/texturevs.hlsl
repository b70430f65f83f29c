// Vertex shader of the 3D compose pass (D3D11Context): places a textured model with the World,
// View and Projection matrices, which the context uploads transposed (column-major for HLSL).
cbuffer MatrixBuffer : register(b0)
{
    matrix World;
    matrix View;
    matrix Projection;
};

struct VertexInput
{
    float3 position : POSITION;
    float2 tex : TEXCOORD0;
    float3 normal : NORMAL;
};

struct PixelInput
{
    float4 position : SV_POSITION;
    float2 tex : TEXCOORD0;
};

PixelInput TextureVertexShader(VertexInput input)
{
    PixelInput output;
    float4 p = float4(input.position, 1.0f);
    p = mul(p, World);
    p = mul(p, View);
    output.position = mul(p, Projection);
    output.tex = input.tex;
    return output;
}
