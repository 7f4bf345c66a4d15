// Stand-in for the absent engine's field serialization (Engine.EntitySystem): the [FieldSerialize]
// fields of an object are written to and read from a TextBlock by reflection. Simple values (string,
// bool, numbers, enums, MathEx types) are attributes in their text form; a List<T> is a child block named
// after the field with one "item" block per element (simple elements as `value = ...`); any other class
// is a child block holding that object's own [FieldSerialize] fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine.Utils;

namespace Engine.EntitySystem
{
	static class FieldSerialization
	{
		// Fields with [FieldSerialize] on the type and all its base types, base first.
		static List<KeyValuePair<string, FieldInfo>> GetFields( Type type )
		{
			List<Type> chain = new List<Type>();
			for( Type t = type; t != null && t != typeof( object ); t = t.BaseType )
				chain.Insert( 0, t );
			List<KeyValuePair<string, FieldInfo>> result = new List<KeyValuePair<string, FieldInfo>>();
			foreach( Type t in chain )
			{
				foreach( FieldInfo field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					FieldSerializeAttribute attribute = (FieldSerializeAttribute)System.Attribute.GetCustomAttribute( field, typeof( FieldSerializeAttribute ) );
					if( attribute != null )
						result.Add( new KeyValuePair<string, FieldInfo>( attribute.PropertyName ?? field.Name, field ) );
				}
			}
			return result;
		}

		static bool IsSimple( Type type )
		{
			if( type == typeof( string ) || type.IsPrimitive || type.IsEnum || type == typeof( decimal ) )
				return true;
			TypeConverter converter = TypeDescriptor.GetConverter( type );
			return converter.CanConvertFrom( typeof( string ) ) && converter.CanConvertTo( typeof( string ) ) && type.IsValueType;
		}

		static Type GetListElementType( Type type )
		{
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) )
				return type.GetGenericArguments()[ 0 ];
			return null;
		}

		public static string ToText( object value )
		{
			return TypeDescriptor.GetConverter( value.GetType() ).ConvertToInvariantString( value );
		}

		public static object FromText( Type type, string text )
		{
			if( type == typeof( string ) )
				return text;
			return TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( text.Trim() );
		}

		/// <summary>True when a child block of that name holds one of the object's fields (a list or an object).</summary>
		public static bool HasFieldBlock( object obj, string blockName )
		{
			foreach( KeyValuePair<string, FieldInfo> pair in GetFields( obj.GetType() ) )
			{
				if( pair.Key == blockName && !IsSimple( pair.Value.FieldType ) )
					return true;
			}
			return false;
		}

		public static void Save( object obj, TextBlock block )
		{
			foreach( KeyValuePair<string, FieldInfo> pair in GetFields( obj.GetType() ) )
			{
				object value = pair.Value.GetValue( obj );
				if( value == null )
					continue;
				Type fieldType = pair.Value.FieldType;
				Type elementType = GetListElementType( fieldType );
				if( elementType != null )
				{
					TextBlock listBlock = block.AddChild( pair.Key );
					foreach( object item in (IList)value )
					{
						TextBlock itemBlock = listBlock.AddChild( "item" );
						if( item == null )
							continue;
						if( IsSimple( elementType ) )
							itemBlock.SetAttribute( "value", ToText( item ) );
						else
							Save( item, itemBlock );
					}
				}
				else if( IsSimple( fieldType ) )
					block.SetAttribute( pair.Key, ToText( value ) );
				else
					Save( value, block.AddChild( pair.Key ) );
			}
		}

		/// <summary>Sets the fields present in the block; the others keep their values. False on a bad value (logged).</summary>
		public static bool Load( object obj, TextBlock block )
		{
			bool ok = true;
			foreach( KeyValuePair<string, FieldInfo> pair in GetFields( obj.GetType() ) )
			{
				Type fieldType = pair.Value.FieldType;
				try
				{
					Type elementType = GetListElementType( fieldType );
					if( elementType != null )
					{
						TextBlock listBlock = block.FindChild( pair.Key );
						if( listBlock == null )
							continue;
						IList list = (IList)Activator.CreateInstance( fieldType );
						foreach( TextBlock itemBlock in listBlock.Children )
						{
							if( IsSimple( elementType ) )
								list.Add( FromText( elementType, itemBlock.GetAttribute( "value" ) ) );
							else
							{
								object item = Activator.CreateInstance( elementType, true );
								Load( item, itemBlock );
								list.Add( item );
							}
						}
						pair.Value.SetValue( obj, list );
					}
					else if( IsSimple( fieldType ) )
					{
						if( block.IsAttributeExist( pair.Key ) )
							pair.Value.SetValue( obj, FromText( fieldType, block.GetAttribute( pair.Key ) ) );
					}
					else
					{
						TextBlock child = block.FindChild( pair.Key );
						if( child == null )
							continue;
						object value = pair.Value.GetValue( obj ) ?? Activator.CreateInstance( fieldType, true );
						Load( value, child );
						pair.Value.SetValue( obj, value );
					}
				}
				catch( Exception e )
				{
					Log.Error( string.Format( "{0}: cannot read \"{1}\": {2}", obj.GetType().Name, pair.Key, e.InnerException != null ? e.InnerException.Message : e.Message ) );
					ok = false;
				}
			}
			return ok;
		}
	}
}
