/*
 * Sortable value that holds either a date or a text; dates compare by value, texts by string
 * order, and every date sorts before every text.
 */
using System;

using ContentManager.UI.Settings;
using ContentManager.Util;
using ContentManager.UI.Utilities;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Controls;

public class DateTextValue : IComparable
{
	public DateTextValue( DateTime date )
	{
		_date = date;
	}

	public DateTextValue( string text )
	{
		if ( text == null )
		{
			throw new ArgumentNullException( nameof( text ) );
		}

		_text = text;
	}

	DateTime? _date;
	string? _text;

	public override string? ToString()
	{
		if ( _date == null )
		{
			return _text;
		}

		return _date.ToString();
	}

	public override bool Equals( object? obj )
	{
		if ( !( obj is DateTextValue otherValue ) )
		{
			return false;
		}

		// Two values are equal when both are dates with the same value, or when both hold the same
		// text.
		if ( ( ( _text == null && otherValue._text == null ) &&
			( _date == otherValue._date ) ) ||
			( _text != null && _text == otherValue._text ) )
		{
			return true;
		}

		return false;
	}

	public override int GetHashCode()
	{
		if ( _text != null )
		{
			return _text.GetHashCode();
		}

		return _date.GetHashCode();
	}

	#region IComparable Members

	public int CompareTo( object? value )
	{
		DateTextValue otherValue = ( DateTextValue ) value!;

		// Mixed kinds: a date against a text returns -1, e.g. any date versus "n/a", and the
		// reverse returns 1.
		if ( _text == null && otherValue._text != null )
		{
			return -1;
		}
		if ( _text != null && otherValue._text == null )
		{
			return 1;
		}
		if ( _text == null && otherValue._text == null )
		{
			return _date!.Value.CompareTo( otherValue._date );
		}
		return _text!.CompareTo( otherValue._text );
	}

	#endregion IComparable Members
}
