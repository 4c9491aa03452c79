/*
 * Assets for slot topper content: RetrieveAsync downloads the layout background at the size given
 * to the constructor.
 */
using System;
using System.Collections.Generic;
using ContentManager.Util;
using ZalvaTro.Base;
using ContentManager.DataModel;
using ContentManager.DataModel.Progressive;
using ZalvaTro.Download.Context;


namespace Signage.Assets;

public class ProgressiveAssets : BaseAssets
{
	#region Constructors

	public ProgressiveAssets(SlotTopperContent content, IPlayerContext context, SizeI desiredBackgroundSize)
		: base(content, context, desiredBackgroundSize)
	{
	}

	#endregion


	private SlotTopperContent TypedContent => (SlotTopperContent)Content;

	#region Generic ProgressiveMeterRetrieval

	public void RetrieveAsync()
	{
		RetrieveBackgroundImageAsync(TypedContent.Layout.Background!);
	}

	#endregion

	#region Progressive Data Update


	public static void SetProgressiveData(List<ProgressiveJackpots> progressiveJackpots, DateTime updateTime)
	{
	}

	public static bool CanProjectValue()
	{
		return true;
	}

	public static double ProjectedValue(string level, DateTime localTime, ProgressiveMeterExtrapolationAlgorithm algorithm)
	{
		return 0;
	}

	#endregion

	/// <summary>
	/// Treats value as hundredths: 12345 becomes 123.45, formatted as currency for the current
	/// culture, for example $123.45 under en-US.
	/// </summary>
	public static string AmountToText(double value)
	{
		return (value / 100).ToString("C");
	}
}
