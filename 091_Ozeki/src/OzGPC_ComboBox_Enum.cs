/*
 * Lists the values of an enum type, or of a nullable enum, as combo box options. FillOptions reads
 * the values and applies the optional filter. AddOption rebuilds the list sorted by display name,
 * with the null option added first. The Value setter marks whichever option has the same integer
 * value, and picking the null option sets Value back to default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki;

public class OzGPC_ComboBox_Enum<T>
:
	OzGPC_ComboBox<T>
{
	public OzGPC_ComboBox_Enum()
	{
	}

	public OzGPC_ComboBox_Enum( string name, T defaultValue = default, string nullOption = null )
	:
		base( name, nullOption )
	{
		Value = defaultValue;
	}

	protected override void AddOption( IEnumerable<T> options )
	{
		Clear();

		if( options == null )
			return;

		//Add null
		AddNullOption();

		//Add enums.
		foreach( T enumVal in options.OrderBy( o => OzA_NiceTypeName.Get( o as Enum ) ).ToArray() )
		{
			// The key is the integer as text, so a value of 3 becomes "3"; the enum itself stays
			// in Object for SelectValue.
			var option = new OzGPC_Option( OzA_NiceTypeName.Get( enumVal as Enum ), Convert.ToInt32( enumVal ).ToString(), false );
			option.Object = enumVal;
			AddOption( option );
		}
	}

	protected override void FillOptions( Expression<Func<T, bool>> filter = null )
	{
		var type = typeof(T);
		// This unwraps Nullable<TEnum> so that nullable enums also get options.
		if( Nullable.GetUnderlyingType( type ) != null )
		{
			type = type.GenericTypeArguments[0];
		}

		if( type.IsEnum )
		{
			Clear();

			var options = type.GetEnumValues().Cast<T>().ToList();
			if( filter != null )
			{
				var exp = filter.Compile();
				options = options.Where( exp ).ToList();
			}

			AddOption( options );
			SetSelectedOption( 0 );
		}
		
		base.FillOptions( filter );
	}

	public override T Value
	{
		get => _value;
		set
		{
			_value = value;

			// Options are matched by integer value, and every other option is deselected.
			foreach( var option in Options )
				if( Convert.ToInt32( option.Object as Enum ) == Convert.ToInt32( value as Enum ) )
					option.IsSelected = true;
				else
					option.IsSelected = false;
		}
	}

	protected override void SelectValue( OzGPC_Option option )
	{
		if( option.Value == NULL_OPTION_ID )
		{
			Value = default;
			return;
		}

		Value = (T)option.Object;
	}
}
