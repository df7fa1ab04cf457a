// NegativeEffect: inverts the colour and keeps alpha. The input is premultiplied, so the
// inverse of rgb is a - rgb. NegativeEffect.ps holds this shader as ps_2_0 bytecode,
// assembled by hand from:
//   ps_2_0
//   dcl t0.xy
//   dcl_2d s0
//   texld r0, t0, s0
//   sub r0.xyz, r0.w, r0
//   mov oC0, r0

sampler2D Input : register(s0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    color.rgb = color.a - color.rgb;
    return color;
}
