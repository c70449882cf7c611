// In-situ sonar: side-scan patches laid on the map. Same vertex layout and constant buffers as
// the sonar viewer; slots follow InSituSonarSceneComponent (t0/t1 patches, t3 depth, t4 palette,
// t5 auto gain).

cbuffer PerFrame : register(b0)
{
    matrix WorldViewTransform;
    float ZoomLevel;
    float RangeLower;
    float RangeUpper;
    float Brightness;
    float Contrast;
    float Opacity;
    float RangeStart;
    float RangeEnd;
    float AGInfluence;
    int DisplayMode;
    int SlantRangeCorrect;
    float Gamma;
    int ViewPortWidthPixels;
    int ViewPortHeightPixels;
    int d1;
    int d2;
};

cbuffer PerScene : register(b1)
{
    float SegmentStartTime;
    float SegmentEndTime;
    float AutoGainDepthLimit;
    float MinDepth;
    float MaxDepth;
    float dummy1;
    float dummy2;
    float dummy3;
};

Texture2DArray PatchTexture : register(t0);
Texture2DArray SpilloverTexture : register(t1);
Texture2D DepthTexture : register(t3);        // 1024 x 1024 depths, row by row in time order
Texture1D PaletteTexture : register(t4);
Texture2D AutoGainTexture : register(t5);

SamplerState PatchSampler : register(s0);
SamplerState DepthSampler : register(s3);
SamplerState PaletteSampler : register(s4);
SamplerState AutoGainSampler : register(s5);

struct VS_IN
{
    float4 pos : POSITION;
    float3 tex : TEXCOORD0;
    float2 limits : TEXCOORD1;
    float time : TEXCOORD2;
};

struct PS_IN
{
    float4 pos : SV_POSITION;
    float3 tex : TEXCOORD0;
    float2 limits : TEXCOORD1;
    float time : TEXCOORD2;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    output.pos = mul(input.pos, WorldViewTransform);
    output.tex = input.tex;
    output.limits = input.limits;
    output.time = input.time;
    return output;
}

float depth_at(float time)
{
    float span = max(SegmentEndTime - SegmentStartTime, 0.001);
    float index = saturate((time - SegmentStartTime) / span) * (1024.0 * 1024.0 - 1.0);
    int row = (int)(index / 1024.0);
    int col = (int)(index - row * 1024.0);
    return DepthTexture.Load(int3(col, row, 0)).r;
}

float4 PS(PS_IN input) : SV_Target
{
    clip(input.time - RangeStart);
    clip(RangeEnd - input.time);
    float raw = lerp(PatchTexture.Sample(PatchSampler, input.tex).r,
                     SpilloverTexture.Sample(PatchSampler, input.tex).r, saturate(ZoomLevel));

    float distance = input.tex.x * input.limits.x;
    if (SlantRangeCorrect != 0)
    {
        float depth = depth_at(input.time);
        distance = sqrt(max(0.0, distance * distance - depth * depth));
    }
    float gained = raw;
    if (AutoGainDepthLimit > 0)
        gained = AutoGainTexture.Sample(AutoGainSampler, float2(saturate(distance / AutoGainDepthLimit), raw)).r;

    float value = saturate(Contrast * (lerp(raw, gained, saturate(AGInfluence)) + Brightness * (150.0 / 255.0) - 0.5) + 0.5);
    float4 c = PaletteTexture.Sample(PaletteSampler, value);
    c.a *= Opacity;
    return c;
}
