/*
 * Declares the state a host exposes through properties: a read-only default culture, plus settable
 * speller settings, working directory, resource database, culture lists, current XML node and user
 * table.
 */
using System.Collections;
using System.Xml;
using GarreLix.Code.Transform;
using GarreLix.Code.Globalization;

namespace GarreLix.Code.Transform
{
	public interface IToolsRootHost
	{
		string DefaultCulture
		{ get;}
		SpellerProperties SpellerProp
		{get;set;}
		string CurrResWorkingDir
		{get;set;}
		string CurrUniResDB
		{get;set;}
		ArrayList SrcCultures
		{get;set;}
		ArrayList DestCultures
		{get;set;}
		XmlNode CurrNode
		{get;set;}
		Hashtable UserAccTable
		{get;set;}
	}
}
