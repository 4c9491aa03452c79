/*
 * XmlSerializer<T> that, while undisposed, handles the static EnumUtils.EnumConversionFailure
 * event and requests the default value on each failure. Because the event is static, this affects
 * every conversion raising it, not only this instance's. Dispose removes the handler.
 */
using System;

namespace ContentManager.Util;

public class LenientXmlSerializer<T> : XmlSerializer<T>, IDisposable	// IDisposable to register and deregister event handler
{
	public LenientXmlSerializer()
	{
		EnumUtils.EnumConversionFailure += EnumUtils_EnumConversionFailure;
	}

	void EnumUtils_EnumConversionFailure(object sender, EnumUtils.EnumConversionFailureEventArgs e)
	{
		e.UseDefaultValue = true;
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		EnumUtils.EnumConversionFailure -= EnumUtils_EnumConversionFailure;
	}

}
