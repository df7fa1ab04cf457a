// GrayscaleEffect: replaces the colour by its luminance and keeps alpha. GrayscaleEffect.ps
// holds this shader as ps_2_0 bytecode, assembled by hand from:
//   ps_2_0
//   dcl t0.xy
//   dcl_2d s0
//   def c2, 0.299, 0.587, 0.114, 0
//   texld r0, t0, s0
//   dp3 r0.xyz, r0, c2
//   mov oC0, r0

sampler2D Input : register(s0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float4 color = tex2D(Input, uv);
    color.rgb = dot(color.rgb, float3(0.299, 0.587, 0.114));
    return color;
}
