// Stand-in for the absent engine's Engine.MathEx: small mutable value types with value equality,
// space-separated text form (ToString / Parse / TypeConverter) and the few math helpers the game calls.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Engine.MathEx
{
	// Shared helpers for the text form "1 2 3" (invariant culture, any whitespace between numbers).
	static class MathText
	{
		public static float[] ParseFloats( string text, int minCount, int maxCount, string typeName )
		{
			if( text == null )
				throw new FormatException( typeName + ": null string" );
			string[] parts = text.Split( new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
			if( parts.Length < minCount || parts.Length > maxCount )
				throw new FormatException( string.Format( "{0}: cannot parse \"{1}\"", typeName, text ) );
			float[] result = new float[ parts.Length ];
			for( int n = 0; n < parts.Length; n++ )
				result[ n ] = float.Parse( parts[ n ], NumberStyles.Float, CultureInfo.InvariantCulture );
			return result;
		}

		// Hash that agrees with ==: 0 and -0 hash alike.
		public static int Hash( float value )
		{
			return value == 0 ? 0 : value.GetHashCode();
		}

		public static string Join( params float[] values )
		{
			string[] parts = new string[ values.Length ];
			for( int n = 0; n < values.Length; n++ )
				parts[ n ] = values[ n ].ToString( CultureInfo.InvariantCulture );
			return string.Join( " ", parts );
		}
	}

	// TypeConverter for every MathEx type: string -> value through the type's static Parse(string),
	// value -> string through ToString(). TypeDescriptor passes the target type to the constructor.
	public class MathExTypeConverter : TypeConverter
	{
		readonly Type type;

		public MathExTypeConverter( Type type )
		{
			this.type = type;
		}

		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string ) || base.CanConvertFrom( context, sourceType );
		}

		public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
		{
			return destinationType == typeof( string ) || base.CanConvertTo( context, destinationType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			string text = value as string;
			if( text != null )
				return type.GetMethod( "Parse", new Type[] { typeof( string ) } ).Invoke( null, new object[] { text.Trim() } );
			return base.ConvertFrom( context, culture, value );
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType == typeof( string ) && value != null )
				return value.ToString();
			return base.ConvertTo( context, culture, value, destinationType );
		}
	}

	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Vec2
	{
		public float X;
		public float Y;

		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y )
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y );
		}

		public float LengthSqr()
		{
			return X * X + Y * Y;
		}

		public float LengthFast()
		{
			return Length();
		}

		// Normalises in place and returns the length before normalising.
		public float Normalize()
		{
			float length = Length();
			if( length != 0 )
			{
				X /= length;
				Y /= length;
			}
			return length;
		}

		public Vec2 GetNormalize()
		{
			Vec2 v = this;
			v.Normalize();
			return v;
		}

		public static float Dot( Vec2 a, Vec2 b )
		{
			return a.X * b.X + a.Y * b.Y;
		}

		// 2-D cross product: X holds the signed area a.X*b.Y - a.Y*b.X (Y is the same value).
		public static Vec2 Cross( Vec2 a, Vec2 b )
		{
			float z = a.X * b.Y - a.Y * b.X;
			return new Vec2( z, z );
		}

		// Exact at the ends: t <= 0 gives a, t >= 1 gives b.
		public static Vec2 Lerp( Vec2 a, Vec2 b, float t )
		{
			if( t <= 0 )
				return a;
			if( t >= 1 )
				return b;
			return new Vec2( a.X + ( b.X - a.X ) * t, a.Y + ( b.Y - a.Y ) * t );
		}

		public static Vec2 operator +( Vec2 a, Vec2 b ) { return new Vec2( a.X + b.X, a.Y + b.Y ); }
		public static Vec2 operator -( Vec2 a, Vec2 b ) { return new Vec2( a.X - b.X, a.Y - b.Y ); }
		public static Vec2 operator -( Vec2 a ) { return new Vec2( -a.X, -a.Y ); }
		public static Vec2 operator *( Vec2 a, Vec2 b ) { return new Vec2( a.X * b.X, a.Y * b.Y ); }
		public static Vec2 operator *( Vec2 a, float s ) { return new Vec2( a.X * s, a.Y * s ); }
		public static Vec2 operator *( float s, Vec2 a ) { return new Vec2( a.X * s, a.Y * s ); }
		public static Vec2 operator /( Vec2 a, Vec2 b ) { return new Vec2( a.X / b.X, a.Y / b.Y ); }
		public static Vec2 operator /( Vec2 a, float s ) { return new Vec2( a.X / s, a.Y / s ); }
		public static bool operator ==( Vec2 a, Vec2 b ) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=( Vec2 a, Vec2 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec2 && this == (Vec2)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( X ) ^ ( MathText.Hash( Y ) * 397 );
		}

		public override string ToString()
		{
			return MathText.Join( X, Y );
		}

		public static Vec2 Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 2, 2, "Vec2" );
			return new Vec2( v[ 0 ], v[ 1 ] );
		}
	}

	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Vec2i
	{
		public int X;
		public int Y;

		public Vec2i( int x, int y )
		{
			X = x;
			Y = y;
		}

		public static bool operator ==( Vec2i a, Vec2i b ) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=( Vec2i a, Vec2i b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec2i && this == (Vec2i)obj;
		}

		public override int GetHashCode()
		{
			return X ^ ( Y * 397 );
		}

		public override string ToString()
		{
			return X.ToString( CultureInfo.InvariantCulture ) + " " + Y.ToString( CultureInfo.InvariantCulture );
		}

		public static Vec2i Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 2, 2, "Vec2i" );
			return new Vec2i( (int)v[ 0 ], (int)v[ 1 ] );
		}
	}

	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );
		public static readonly Vec3 XAxis = new Vec3( 1, 0, 0 );
		public static readonly Vec3 YAxis = new Vec3( 0, 1, 0 );
		public static readonly Vec3 ZAxis = new Vec3( 0, 0, 1 );

		public Vec3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length()
		{
			return (float)Math.Sqrt( LengthSqr() );
		}

		public float LengthSqr()
		{
			return X * X + Y * Y + Z * Z;
		}

		// Normalises in place and returns the length before normalising.
		public float Normalize()
		{
			float length = Length();
			if( length != 0 )
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
			return length;
		}

		public Vec3 GetNormalize()
		{
			Vec3 v = this;
			v.Normalize();
			return v;
		}

		public static float Dot( Vec3 a, Vec3 b )
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vec3 Cross( Vec3 a, Vec3 b )
		{
			return new Vec3( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X );
		}

		public static Vec3 operator +( Vec3 a, Vec3 b ) { return new Vec3( a.X + b.X, a.Y + b.Y, a.Z + b.Z ); }
		public static Vec3 operator -( Vec3 a, Vec3 b ) { return new Vec3( a.X - b.X, a.Y - b.Y, a.Z - b.Z ); }
		public static Vec3 operator -( Vec3 a ) { return new Vec3( -a.X, -a.Y, -a.Z ); }
		public static Vec3 operator *( Vec3 a, float s ) { return new Vec3( a.X * s, a.Y * s, a.Z * s ); }
		public static Vec3 operator *( float s, Vec3 a ) { return new Vec3( a.X * s, a.Y * s, a.Z * s ); }
		public static Vec3 operator /( Vec3 a, float s ) { return new Vec3( a.X / s, a.Y / s, a.Z / s ); }
		public static bool operator ==( Vec3 a, Vec3 b ) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=( Vec3 a, Vec3 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec3 && this == (Vec3)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( X ) ^ ( MathText.Hash( Y ) * 397 ) ^ ( MathText.Hash( Z ) * 7919 );
		}

		public override string ToString()
		{
			return MathText.Join( X, Y, Z );
		}

		public static Vec3 Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 3, 3, "Vec3" );
			return new Vec3( v[ 0 ], v[ 1 ], v[ 2 ] );
		}
	}

	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Vec4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vec4( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		// Exact at the ends: t <= 0 gives a, t >= 1 gives b.
		public static Vec4 Lerp( Vec4 a, Vec4 b, float t )
		{
			if( t <= 0 )
				return a;
			if( t >= 1 )
				return b;
			return new Vec4( a.X + ( b.X - a.X ) * t, a.Y + ( b.Y - a.Y ) * t, a.Z + ( b.Z - a.Z ) * t, a.W + ( b.W - a.W ) * t );
		}

		public static bool operator ==( Vec4 a, Vec4 b ) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
		public static bool operator !=( Vec4 a, Vec4 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Vec4 && this == (Vec4)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( X ) ^ ( MathText.Hash( Y ) * 397 ) ^ ( MathText.Hash( Z ) * 7919 ) ^ ( MathText.Hash( W ) * 104729 );
		}

		public override string ToString()
		{
			return MathText.Join( X, Y, Z, W );
		}

		public static Vec4 Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 4, 4, "Vec4" );
			return new Vec4( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}
	}

	// Axis-aligned rectangle; Y grows downwards in screen space, so Top <= Bottom for a normal rect.
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Rect
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public Rect( float left, float top, float right, float bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Rect( Vec2 minimum, Vec2 maximum )
		{
			Left = minimum.X;
			Top = minimum.Y;
			Right = maximum.X;
			Bottom = maximum.Y;
		}

		public Rect( Rect source )
		{
			this = source;
		}

		public Vec2 Minimum
		{
			get { return new Vec2( Left, Top ); }
			set { Left = value.X; Top = value.Y; }
		}

		public Vec2 Maximum
		{
			get { return new Vec2( Right, Bottom ); }
			set { Right = value.X; Bottom = value.Y; }
		}

		public Vec2 LeftTop { get { return new Vec2( Left, Top ); } }
		public Vec2 RightTop { get { return new Vec2( Right, Top ); } }
		public Vec2 LeftBottom { get { return new Vec2( Left, Bottom ); } }
		public Vec2 RightBottom { get { return new Vec2( Right, Bottom ); } }

		public Vec2 Size
		{
			get { return new Vec2( Right - Left, Bottom - Top ); }
		}

		public Vec2 GetSize()
		{
			return Size;
		}

		public Vec2 GetCenter()
		{
			return new Vec2( ( Left + Right ) * 0.5f, ( Top + Bottom ) * 0.5f );
		}

		// Edges inclusive.
		public bool IsContainsPoint( Vec2 point )
		{
			return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
		}

		// Rectangles that only touch along an edge do not intersect.
		public bool IsIntersectsRect( Rect rect )
		{
			return rect.Left < Right && rect.Right > Left && rect.Top < Bottom && rect.Bottom > Top;
		}

		public static bool operator ==( Rect a, Rect b ) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
		public static bool operator !=( Rect a, Rect b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Rect && this == (Rect)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( Left ) ^ ( MathText.Hash( Top ) * 397 ) ^ ( MathText.Hash( Right ) * 7919 ) ^ ( MathText.Hash( Bottom ) * 104729 );
		}

		public override string ToString()
		{
			return MathText.Join( Left, Top, Right, Bottom );
		}

		public static Rect Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 4, 4, "Rect" );
			return new Rect( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}
	}

	// Integer rectangle (viewport dimensions in pixels).
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Recti
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Recti( int left, int top, int right, int bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Vec2i Size
		{
			get { return new Vec2i( Right - Left, Bottom - Top ); }
		}

		public static bool operator ==( Recti a, Recti b ) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
		public static bool operator !=( Recti a, Recti b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Recti && this == (Recti)obj;
		}

		public override int GetHashCode()
		{
			return Left ^ ( Top * 397 ) ^ ( Right * 7919 ) ^ ( Bottom * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Left, Top, Right, Bottom );
		}

		public static Recti Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 4, 4, "Recti" );
			return new Recti( (int)v[ 0 ], (int)v[ 1 ], (int)v[ 2 ], (int)v[ 3 ] );
		}
	}

	// RGBA colour, components usually 0..1. Parse accepts "r g b" (alpha 1) or "r g b a".
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct ColorValue
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public ColorValue( float red, float green, float blue )
			: this( red, green, blue, 1 )
		{
		}

		public ColorValue( float red, float green, float blue, float alpha )
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		// Clamps every component into [min, max] in place.
		public void Clamp( ColorValue min, ColorValue max )
		{
			Red = Math.Min( Math.Max( Red, min.Red ), max.Red );
			Green = Math.Min( Math.Max( Green, min.Green ), max.Green );
			Blue = Math.Min( Math.Max( Blue, min.Blue ), max.Blue );
			Alpha = Math.Min( Math.Max( Alpha, min.Alpha ), max.Alpha );
		}

		public Vec4 ToVec4()
		{
			return new Vec4( Red, Green, Blue, Alpha );
		}

		public static ColorValue operator *( ColorValue a, ColorValue b )
		{
			return new ColorValue( a.Red * b.Red, a.Green * b.Green, a.Blue * b.Blue, a.Alpha * b.Alpha );
		}

		public static ColorValue operator *( ColorValue a, float s )
		{
			return new ColorValue( a.Red * s, a.Green * s, a.Blue * s, a.Alpha * s );
		}

		public static bool operator ==( ColorValue a, ColorValue b ) { return a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue && a.Alpha == b.Alpha; }
		public static bool operator !=( ColorValue a, ColorValue b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is ColorValue && this == (ColorValue)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( Red ) ^ ( MathText.Hash( Green ) * 397 ) ^ ( MathText.Hash( Blue ) * 7919 ) ^ ( MathText.Hash( Alpha ) * 104729 );
		}

		public override string ToString()
		{
			return MathText.Join( Red, Green, Blue, Alpha );
		}

		public static ColorValue Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 3, 4, "ColorValue" );
			return new ColorValue( v[ 0 ], v[ 1 ], v[ 2 ], v.Length == 4 ? v[ 3 ] : 1 );
		}
	}

	// Two colours; text form is the eight numbers "r g b a r g b a" (or six, alphas 1).
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct ColorValueRange
	{
		public ColorValue Minimum;
		public ColorValue Maximum;

		public ColorValueRange( ColorValue minimum, ColorValue maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public static bool operator ==( ColorValueRange a, ColorValueRange b ) { return a.Minimum == b.Minimum && a.Maximum == b.Maximum; }
		public static bool operator !=( ColorValueRange a, ColorValueRange b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is ColorValueRange && this == (ColorValueRange)obj;
		}

		public override int GetHashCode()
		{
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return Minimum.ToString() + " " + Maximum.ToString();
		}

		public static ColorValueRange Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 6, 8, "ColorValueRange" );
			if( v.Length == 6 )
				return new ColorValueRange( new ColorValue( v[ 0 ], v[ 1 ], v[ 2 ] ), new ColorValue( v[ 3 ], v[ 4 ], v[ 5 ] ) );
			if( v.Length == 8 )
				return new ColorValueRange( new ColorValue( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] ), new ColorValue( v[ 4 ], v[ 5 ], v[ 6 ], v[ 7 ] ) );
			throw new FormatException( "ColorValueRange: cannot parse \"" + text + "\"" );
		}
	}

	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Range
	{
		public float Minimum;
		public float Maximum;

		public Range( float minimum, float maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public static bool operator ==( Range a, Range b ) { return a.Minimum == b.Minimum && a.Maximum == b.Maximum; }
		public static bool operator !=( Range a, Range b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Range && this == (Range)obj;
		}

		public override int GetHashCode()
		{
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return MathText.Join( Minimum, Maximum );
		}

		public static Range Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 2, 2, "Range" );
			return new Range( v[ 0 ], v[ 1 ] );
		}
	}

	// An angle in degrees; converts implicitly to and from float.
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Degree
	{
		float value;

		public Degree( float value )
		{
			this.value = value;
		}

		public static implicit operator Degree( float value ) { return new Degree( value ); }
		public static implicit operator float( Degree d ) { return d.value; }

		public static Degree operator +( Degree a, Degree b ) { return new Degree( a.value + b.value ); }
		public static Degree operator -( Degree a, Degree b ) { return new Degree( a.value - b.value ); }
		public static Degree operator *( Degree a, float s ) { return new Degree( a.value * s ); }
		public static Degree operator /( Degree a, float s ) { return new Degree( a.value / s ); }
		public static bool operator ==( Degree a, Degree b ) { return a.value == b.value; }
		public static bool operator !=( Degree a, Degree b ) { return a.value != b.value; }

		public override bool Equals( object obj )
		{
			return obj is Degree && this == (Degree)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( value );
		}

		public override string ToString()
		{
			return value.ToString( CultureInfo.InvariantCulture );
		}

		public static Degree Parse( string text )
		{
			return new Degree( MathText.ParseFloats( text, 1, 1, "Degree" )[ 0 ] );
		}
	}

	// 3x3 matrix stored as three column vectors; Item0 is the local X axis (forward).
	public struct Mat3
	{
		public Vec3 Item0;
		public Vec3 Item1;
		public Vec3 Item2;

		public static readonly Mat3 Identity = new Mat3( Vec3.XAxis, Vec3.YAxis, Vec3.ZAxis );

		public Mat3( Vec3 item0, Vec3 item1, Vec3 item2 )
		{
			Item0 = item0;
			Item1 = item1;
			Item2 = item2;
		}

		public static Vec3 operator *( Mat3 m, Vec3 v )
		{
			return m.Item0 * v.X + m.Item1 * v.Y + m.Item2 * v.Z;
		}

		public static bool operator ==( Mat3 a, Mat3 b ) { return a.Item0 == b.Item0 && a.Item1 == b.Item1 && a.Item2 == b.Item2; }
		public static bool operator !=( Mat3 a, Mat3 b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Mat3 && this == (Mat3)obj;
		}

		public override int GetHashCode()
		{
			return Item0.GetHashCode() ^ ( Item1.GetHashCode() * 397 ) ^ ( Item2.GetHashCode() * 7919 );
		}

		public override string ToString()
		{
			return Item0.ToString() + " " + Item1.ToString() + " " + Item2.ToString();
		}
	}

	// Unit quaternion rotation (X, Y, Z vector part, W scalar part).
	[TypeConverter( typeof( MathExTypeConverter ) )]
	public struct Quat
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		// Rotation that turns the X axis towards 'direction' while keeping Z up (yaw, then pitch).
		public static Quat FromDirectionZAxisUp( Vec3 direction )
		{
			Vec3 dir = direction.GetNormalize();
			float yaw = (float)Math.Atan2( dir.Y, dir.X );
			float pitch = -(float)Math.Asin( Math.Max( -1f, Math.Min( 1f, dir.Z ) ) );
			Quat yawQuat = new Quat( 0, 0, (float)Math.Sin( yaw * 0.5f ), (float)Math.Cos( yaw * 0.5f ) );
			Quat pitchQuat = new Quat( 0, (float)Math.Sin( pitch * 0.5f ), 0, (float)Math.Cos( pitch * 0.5f ) );
			return yawQuat * pitchQuat;
		}

		// Spherical interpolation along the shorter arc; exact at t = 0 and t = 1.
		public static Quat Slerp( Quat a, Quat b, float t )
		{
			if( t <= 0 )
				return a;
			if( t >= 1 )
				return b;
			float cos = a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
			if( cos < 0 )
			{
				cos = -cos;
				b = new Quat( -b.X, -b.Y, -b.Z, -b.W );
			}
			float ka, kb;
			if( cos > 0.9999f )
			{
				ka = 1 - t;
				kb = t;
			}
			else
			{
				float angle = (float)Math.Acos( cos );
				float sin = (float)Math.Sin( angle );
				ka = (float)Math.Sin( ( 1 - t ) * angle ) / sin;
				kb = (float)Math.Sin( t * angle ) / sin;
			}
			Quat q = new Quat( a.X * ka + b.X * kb, a.Y * ka + b.Y * kb, a.Z * ka + b.Z * kb, a.W * ka + b.W * kb );
			float length = (float)Math.Sqrt( q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W );
			if( length != 0 )
				q = new Quat( q.X / length, q.Y / length, q.Z / length, q.W / length );
			return q;
		}

		public Mat3 ToMat3()
		{
			float xx = X * X, yy = Y * Y, zz = Z * Z;
			float xy = X * Y, xz = X * Z, yz = Y * Z;
			float wx = W * X, wy = W * Y, wz = W * Z;
			return new Mat3(
				new Vec3( 1 - 2 * ( yy + zz ), 2 * ( xy + wz ), 2 * ( xz - wy ) ),
				new Vec3( 2 * ( xy - wz ), 1 - 2 * ( xx + zz ), 2 * ( yz + wx ) ),
				new Vec3( 2 * ( xz + wy ), 2 * ( yz - wx ), 1 - 2 * ( xx + yy ) ) );
		}

		public Vec3 GetUp()
		{
			return this * Vec3.ZAxis;
		}

		public static Quat operator *( Quat a, Quat b )
		{
			return new Quat(
				a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
				a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
				a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
				a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z );
		}

		public static Vec3 operator *( Quat q, Vec3 v )
		{
			return q.ToMat3() * v;
		}

		public static bool operator ==( Quat a, Quat b ) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
		public static bool operator !=( Quat a, Quat b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Quat && this == (Quat)obj;
		}

		public override int GetHashCode()
		{
			return MathText.Hash( X ) ^ ( MathText.Hash( Y ) * 397 ) ^ ( MathText.Hash( Z ) * 7919 ) ^ ( MathText.Hash( W ) * 104729 );
		}

		public override string ToString()
		{
			return MathText.Join( X, Y, Z, W );
		}

		public static Quat Parse( string text )
		{
			float[] v = MathText.ParseFloats( text, 4, 4, "Quat" );
			return new Quat( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}
	}

	public struct Ray
	{
		public Vec3 Origin;
		public Vec3 Direction;

		public Ray( Vec3 origin, Vec3 direction )
		{
			Origin = origin;
			Direction = direction;
		}

		public Vec3 GetPointOnRay( float t )
		{
			return Origin + Direction * t;
		}

		public static bool operator ==( Ray a, Ray b ) { return a.Origin == b.Origin && a.Direction == b.Direction; }
		public static bool operator !=( Ray a, Ray b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Ray && this == (Ray)obj;
		}

		public override int GetHashCode()
		{
			return Origin.GetHashCode() ^ ( Direction.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return Origin.ToString() + " " + Direction.ToString();
		}
	}

	// Axis-aligned box in world space.
	public struct Bounds
	{
		public Vec3 Minimum;
		public Vec3 Maximum;

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public Vec3 GetCenter()
		{
			return ( Minimum + Maximum ) * 0.5f;
		}

		public Vec3 GetSize()
		{
			return Maximum - Minimum;
		}

		// Fills (and allocates when needed) the eight corners.
		public void ToPoints( ref Vec3[] points )
		{
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			for( int n = 0; n < 8; n++ )
			{
				points[ n ] = new Vec3(
					( n & 1 ) != 0 ? Maximum.X : Minimum.X,
					( n & 2 ) != 0 ? Maximum.Y : Minimum.Y,
					( n & 4 ) != 0 ? Maximum.Z : Minimum.Z );
			}
		}

		public static bool operator ==( Bounds a, Bounds b ) { return a.Minimum == b.Minimum && a.Maximum == b.Maximum; }
		public static bool operator !=( Bounds a, Bounds b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Bounds && this == (Bounds)obj;
		}

		public override int GetHashCode()
		{
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return Minimum.ToString() + " " + Maximum.ToString();
		}
	}

	// Oriented box: centre, half sizes and axes.
	public struct Box
	{
		public Vec3 Center;
		public Vec3 Extents;
		public Mat3 Axis;

		public Box( Vec3 center, Vec3 extents, Mat3 axis )
		{
			Center = center;
			Extents = extents;
			Axis = axis;
		}

		// Fills (and allocates when needed) the eight corners.
		public void ToPoints( ref Vec3[] points )
		{
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			for( int n = 0; n < 8; n++ )
			{
				Vec3 local = new Vec3(
					( n & 1 ) != 0 ? Extents.X : -Extents.X,
					( n & 2 ) != 0 ? Extents.Y : -Extents.Y,
					( n & 4 ) != 0 ? Extents.Z : -Extents.Z );
				points[ n ] = Center + Axis * local;
			}
		}

		public static bool operator ==( Box a, Box b ) { return a.Center == b.Center && a.Extents == b.Extents && a.Axis == b.Axis; }
		public static bool operator !=( Box a, Box b ) { return !( a == b ); }

		public override bool Equals( object obj )
		{
			return obj is Box && this == (Box)obj;
		}

		public override int GetHashCode()
		{
			return Center.GetHashCode() ^ ( Extents.GetHashCode() * 397 );
		}
	}

	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;

		public static float Sin( float radians )
		{
			return (float)Math.Sin( radians );
		}

		public static float DegToRad( float degrees )
		{
			return degrees * PI / 180.0f;
		}
	}

	// The random source behind World.Instance.Random (not named Random: the game also uses System.Random
	// in files that import Engine.MathEx). Seedable for deterministic runs.
	public class EngineRandom
	{
		readonly System.Random random;

		public EngineRandom()
		{
			random = new System.Random();
		}

		public EngineRandom( int seed )
		{
			random = new System.Random( seed );
		}

		// Non-negative int.
		public int Next()
		{
			return random.Next();
		}

		// 0 .. max-1.
		public int Next( int max )
		{
			return random.Next( max );
		}

		// [0, 1).
		public float NextFloat()
		{
			return (float)random.NextDouble();
		}

		// [-1, 1).
		public float NextFloatCenter()
		{
			return (float)( random.NextDouble() * 2.0 - 1.0 );
		}
	}
}
