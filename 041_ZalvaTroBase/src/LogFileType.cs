/*
 * Selects which log files an operation covers, from one kind to all.
 */
namespace ZalvaTro.Base;

public enum LogFileType {
	AppAndReporting,
	Cloud,
	Reporting,
	Application,
	Auxiliary,
	All
}
