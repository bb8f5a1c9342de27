/*
 * Declares the handler signature for calls from a Flash movie; the object a handler returns is the
 * call's result, as in proxy_ExternalInterfaceCall.
 */
namespace Flash.External
{
	public delegate object ExternalInterfaceCallEventHandler(object sender, ExternalInterfaceCallEventArgs e);
}
