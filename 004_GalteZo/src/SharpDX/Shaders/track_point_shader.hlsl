// Track points: one small circle per point (instanced), coloured by its depth through the
// palette. Slots follow TrackPointsSceneComponent.

cbuffer PerFrame : register(b0)
{
    matrix WorldViewTransform;   // map position to the viewport
    matrix Scale;                // circle size in viewport units, the same at any zoom
};

cbuffer PerScene : register(b1)
{
    float MinDepth;
    float MaxDepth;
    float dummy1;
    float dummy2;
};

Texture1D PaletteTexture : register(t0);
SamplerState PaletteSampler : register(s0);

struct VS_IN
{
    float4 pos : POSITION;         // circle vertex
    float4 location : INSTANCE0;   // point position
    float depth : INSTANCE1;
};

struct PS_IN
{
    float4 pos : SV_POSITION;
    float depth : TEXCOORD0;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    float4 centre = mul(input.location, WorldViewTransform);
    float4 offset = mul(float4(input.pos.xy, 0, 0), Scale);
    output.pos = float4(centre.xy + offset.xy, input.location.z, 1);
    output.depth = input.depth;
    return output;
}

float4 PS(PS_IN input) : SV_Target
{
    float range = max(MaxDepth - MinDepth, 0.001);
    return PaletteTexture.Sample(PaletteSampler, saturate((input.depth - MinDepth) / range));
}
