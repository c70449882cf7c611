// Sonar viewer: draws sonar patches (one byte per sample in a texture array) through a palette.
// VS places the patch quads; PS colours a down-looking channel; PS_SS colours a side-scan channel
// with the auto-gain correction. Constant buffers and slots follow DX10SonarViewerScene.

cbuffer PerFrame : register(b0)
{
    matrix WorldViewTransform;
    float ZoomLevel;        // 0..1: how much of the next smaller detail level shows through
    float RangeLower;
    float RangeUpper;
    float Brightness;
    float Contrast;
    float Opacity;
    float RangeStart;       // time window (s) outside which nothing is drawn
    float RangeEnd;
    float AGInfluence;      // 0 = raw values, 1 = fully auto-gain corrected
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
Texture1D DepthTexture : register(t2);
Texture1D PaletteTexture : register(t3);
Texture2D AutoGainTexture : register(t4);

SamplerState PatchSampler : register(s0);
SamplerState DepthSampler : register(s2);
SamplerState PaletteSampler : register(s3);
SamplerState AutoGainSampler : register(s4);

struct VS_IN
{
    float4 pos : POSITION;
    float3 tex : TEXCOORD0;     // u = across the ping, v = along the pings, w = array index
    float2 limits : TEXCOORD1;
    float time : TEXCOORD2;     // seconds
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

float sample_patch(float3 tex)
{
    float detail = PatchTexture.Sample(PatchSampler, tex).r;
    float coarse = SpilloverTexture.Sample(PatchSampler, tex).r;
    return lerp(detail, coarse, saturate(ZoomLevel));
}

// Brightness and contrast as the software path applies them: contrast around mid grey, brightness
// adding up to 150 of 255.
float adjust(float value)
{
    return saturate(Contrast * (value + Brightness * (150.0 / 255.0) - 0.5) + 0.5);
}

float4 colour(float value)
{
    float4 c = PaletteTexture.Sample(PaletteSampler, value);
    c.a *= Opacity;
    return c;
}

float4 PS(PS_IN input) : SV_Target
{
    clip(input.time - RangeStart);
    clip(RangeEnd - input.time);
    return colour(adjust(sample_patch(input.tex)));
}

float4 PS_SS(PS_IN input) : SV_Target
{
    clip(input.time - RangeStart);
    clip(RangeEnd - input.time);
    float raw = sample_patch(input.tex);

    // Distance from the transducer: u runs across the ping over the segment's range (limits.x).
    float distance = input.tex.x * input.limits.x;
    float span = max(SegmentEndTime - SegmentStartTime, 0.001);
    float depth = DepthTexture.Sample(DepthSampler, saturate((input.time - SegmentStartTime) / span)).r;
    if (SlantRangeCorrect != 0)
        distance = sqrt(max(0.0, distance * distance - depth * depth));

    float gained = raw;
    if (AutoGainDepthLimit > 0)
        gained = AutoGainTexture.Sample(AutoGainSampler, float2(saturate(distance / AutoGainDepthLimit), raw)).r;

    return colour(adjust(lerp(raw, gained, saturate(AGInfluence))));
}
