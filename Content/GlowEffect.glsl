// GlowRenderer's blur, packed by stubs/EffectCompiler.cs: a pixel shader run under SpriteBatch,
// a 9-tap gaussian along BlurStep (UV units between taps), drawn in the sprite's colour.

//@pixel
//@param BlurStep 2
//@sampler ps_s0
uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 uv = vTexCoord0.xy;
	vec2 step = ps_uniforms_vec4[0].xy;
	vec4 sum = texture2D(ps_s0, uv) * 0.2270270;
	sum += (texture2D(ps_s0, uv + step * 1.3846154) + texture2D(ps_s0, uv - step * 1.3846154)) * 0.3162162;
	sum += (texture2D(ps_s0, uv + step * 3.2307692) + texture2D(ps_s0, uv - step * 3.2307692)) * 0.0702703;
	gl_FragColor = sum * vFrontColor;
}
