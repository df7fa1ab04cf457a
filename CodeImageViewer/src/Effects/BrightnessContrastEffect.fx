// BrightnessContrastEffect: scales the colour about mid-gray by Contrast (0..2, neutral 1) and
// shifts it by Brightness (-1..1, neutral 0), keeping alpha. The input is premultiplied, so
// mid-gray is 0.5 * a. BrightnessContrastEffect.ps holds this shader as ps_2_0 bytecode,
// assembled by hand from:
//   ps_2_0
//   dcl t0.xy
//   dcl_2d s0
//   def c2, 0.5, 0, 0, 0
//   texld r0, t0, s0
//   mad r1.xyz, r0.w, -c2.x, r0
//   add r2.x, c0.x, c2.x
//   mul r2.x, r2.x, r0.w
//   mad_sat r0.xyz, r1, c1.x, r2.x
//   mov oC0, r0

sampler2D Input : register(s0);
float Brightness : register(c0);
float Contrast : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    color.rgb = saturate((color.rgb - 0.5 * color.a) * Contrast + (0.5 + Brightness) * color.a);
    return color;
}
