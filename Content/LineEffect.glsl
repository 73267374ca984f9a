// LineRenderer's effect, packed by stubs/EffectCompiler.cs. Each vertex of the capsule template
// carries the slot of its line in TextureCoordinate.Y; z (-0.5 or +0.5) picks the end, and x and y
// lie on the half circles of the round caps.

//@vertex
//@param Projection 4x4
//@param Colors 4[40]
//@param CenterAndDir 4[40]
//@param RadiusAndLength 2[40]
//@attribute vs_v0 Position
//@attribute vs_v1 TextureCoordinate
uniform vec4 vs_uniforms_vec4[124];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vFrontColor;

void main()
{
	int slot = int(vs_v1.y + 0.5);
	vec4 center_and_dir = vs_uniforms_vec4[44 + slot];
	vec2 radius_and_length = vs_uniforms_vec4[84 + slot].xy;
	vec2 dir = center_and_dir.zw;
	vec2 across = vec2(-dir.y, dir.x);

	// Stretched along the line by its length, and by its thickness across and around the caps.
	vec2 pos = center_and_dir.xy
		+ dir * (vs_v0.z * radius_and_length.y + vs_v0.x * radius_and_length.x)
		+ across * (vs_v0.y * radius_and_length.x);

	vec4 p = vec4(pos, 0.0, 1.0);
	gl_Position = vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]), dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));
	vFrontColor = vs_uniforms_vec4[4 + slot];

	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}

//@pixel
varying vec4 vFrontColor;

void main()
{
	gl_FragColor = vFrontColor;
}
