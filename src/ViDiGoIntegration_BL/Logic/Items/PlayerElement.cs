/*
 * Turns one player playback XML node into a snapshot of the playing item and renders it as JSON.
 * Build first checks for an Elem node, a nonzero Freq and a non-empty FONO_INFO file name, logging
 * a warning and returning null if any is missing. It then fills every property through small
 * static readers that fall back to defaults when nodes are absent. The plugin configuration
 * decides the non-title and black-list flags, and the event time decides a short start delay.
 * IsSameAs matches items by Id and block file name, and ToJObject hides artist and title for
 * non-title items.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Solrovan.AirSchedule;
using Solrovan.Sys;
using Newtonsoft.Json.Linq;
using CommonUtils.Extensions.Xml;
using ViDiGoIntegrationBL.Config.Items;

namespace ViDiGoIntegrationBL.Logic.Items
{
  public class PlayerElement
  {
    public int Id { get; private set; }
    public string BlockFileName { get; private set; }
    public string Name { get; private set; }
    public string Artist { get; private set; }
    public string Title { get; private set; }
    public string Duration { get; private set; }
    public string MsStartOffset { get; private set; }
    public string Type { get; private set; }
    public string Category { get; private set; }
    /// <summary>
    /// Status stays publicly settable, so IsPlaying follows any later status update made by
    /// callers.
    /// </summary>
    public bool IsPlaying => Status == "playing";
    public string Status { get; set; }
    public bool NonTitle { get; private set; }
    public bool InBlackList { get; private set; }
    public long StartPlayDelay { get; set; }

    /// <summary>
    /// Private constructor, so instances come only from Build.
    /// </summary>
    PlayerElement()
    {
    }


		public static PlayerElement Build(XElement nodeXml, ViDiGoPluginConfig config, long eventLocalTime, D2LogStream debugLog)
    {
      XElement elemXml = nodeXml.Element("Elem");
      if (elemXml == null)
      {
        debugLog.Warning("ViDiGo: Elem parse error", $"'Elem' node not fount\r\n{nodeXml}");
        return null;
      }
      int freq = elemXml.Element("Freq").ToInt();
      // A zero frequency is rejected because GetMsStartOffset divides by it.
      if (freq == 0)
      {
        debugLog.Warning("ViDiGo: Elem parse error", $"'Freq' node not fount\r\n{elemXml}");
        return null;
      }
      string fileName = elemXml.Element("FONO_INFO")?.Element("FileName").ToString((string)null);
      if (string.IsNullOrEmpty(fileName))
      {
        debugLog.Warning("ViDiGo: Elem parse error", $"'FileName' node not fount\r\n{elemXml}");
        return null;
      }
      // For example "Song_(AB12CD34).wav" becomes "Song", with the extension removed first and
      // then the bracketed postfix.
      string name = CutNamePostfix(Path.GetFileNameWithoutExtension(fileName));
      

      return new PlayerElement
      {
        Id = GetId(elemXml),
        BlockFileName = GetBlockFileName(nodeXml),
        Status = GetStatus(nodeXml),
        Name = name,
        Artist = GetArtist(elemXml),
        Title = GetTitle(elemXml),
        Duration = GetDuration(elemXml),
        MsStartOffset = GetMsStartOffset(elemXml, freq),
        Type = GetElemType(nodeXml),
        Category = GetCategory(elemXml),
        NonTitle = GetIsNonTitle(elemXml, config),
        InBlackList = GetIsInBlackList(nodeXml, config),
        StartPlayDelay = GetStartPlayDelay(nodeXml, config, eventLocalTime),
      };
    }

    static int GetId(XContainer elemXml)
    {
      return elemXml.Element("ID").ToInt(-1);
    }

    static string GetBlockFileName(XContainer nodeXml)
    {
      return nodeXml.Element("Block")?.Element("FileName")?.Value ?? string.Empty;
    }

    static string GetStatus(XElement nodeXml)
    {
      return nodeXml.Element("STATUS")?.Value ?? string.Empty;
    }

    static string GetArtist(XContainer elemXml)
    {
      return elemXml.Element("FONO_INFO")?.Element("FONO_STRING_INFO")?.Element("Artist").ToString((string)null) ?? string.Empty;
    }

    static string GetTitle(XContainer elemXml)
    {
      return elemXml.Element("FONO_INFO")?.Element("FONO_STRING_INFO")?.Element("Name").ToString((string)null) ?? string.Empty;
    }

    static string GetDuration(XContainer elemXml)
    {
      // Runtime is read as milliseconds, for example 185000 gives "00:03:05".
      return TimeSpan.FromMilliseconds(elemXml.Element("Runtime").ToInt()).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
    }

    static string GetMsStartOffset(XContainer elemXml, int freq)
    {
      int rollIn = elemXml.Element("FONO_INFO")?.Element("RollIn").ToInt() ?? 0;
      // RollIn is counted in units of 1/freq second and converted with integer division, for
      // example RollIn 22050 at Freq 44100 gives "500".
      return (rollIn * 1000 /*ms*/ / freq).ToString();
    }

    static string GetElemType(XContainer nodeXml)
    {
      // A missing Block or Type gives -1; any value not matching a listed BlockType member yields
      // an empty string.
      int blockType = nodeXml.Element("Block")?.Element("Type").ToInt(-1) ?? -1;
      switch (blockType)
      {
        case (int)BlockType.Commercial: return "Commercial";
        case (int)BlockType.News: return "News";
        case (int)BlockType.Broadcast: return "Broadcast";
        case (int)BlockType.Music: return "Music";
        case (int)BlockType.Unknown: return "Undefined";
        default: return string.Empty;
      }
    }

    static string GetCategory(XContainer elemXml)
    {
      // Unlike artist and title, this can return null; ToJObject replaces it with an empty string.
      return elemXml.Element("FONO_INFO")?.Element("FONO_STRING_INFO")?.Element("Category").ToString((string)null);
    }
    
    static bool GetIsNonTitle(XContainer elemXml, ViDiGoPluginConfig config)
    {
      // When UserAttribs or the named attribute is absent, the left side is null, so the item
      // counts as non-title only if the configured value is itself null.
      return (elemXml.Element("UserAttribs")?.Elements("ELEM")
               .FirstOrDefault(x => x.Element("Name")?.Value == config.NonTitleAttribute)
               ?.Element("Value")?.Value) == config.NonTitleAttributeValue;
    }
    
    static bool GetIsInBlackList(XContainer nodeXml, ViDiGoPluginConfig config)
    {
      int blockType = nodeXml.Element("Block")?.Element("Type").ToInt(-1) ?? -1;
      // BlackListTypes is used as a bit mask against the block type value; the IsDefined check
      // keeps an undefined value such as -1, which would share bits with any nonzero mask, from
      // matching.
      if (Enum.IsDefined(typeof(BlockType), blockType) && (config.BlackListTypes & blockType) != 0) return true;

      // Otherwise the same attribute test as GetIsNonTitle applies, reading Elem from the node.
      return (nodeXml.Element("Elem")?.Element("UserAttribs")?.Elements("ELEM")
               .FirstOrDefault(x => x.Element("Name")?.Value == config.BlackListAttribute)
               ?.Element("Value")?.Value) == config.BlackListAttributeValue;
    }

    static long GetStartPlayDelay(XContainer nodeXml, ViDiGoPluginConfig config, long eventLocalTime)
    {
      // A zero event time or start time means no reference point, so no delay is reported.
      if (eventLocalTime == 0) return 0;

      long startTime = nodeXml.Elements("FullSndSrcStart").FirstOrDefault()?.ToLong() ?? 0;
      if (startTime == 0) return 0;

      // Both values are in ticks, for example a difference of 25,000,000 ticks gives 2500 ms.
      long delayMs = (startTime - eventLocalTime) / TimeSpan.TicksPerMillisecond;
      // Only delays strictly between zero and ten seconds are kept.
      if (delayMs <= 0 || delayMs >= 10000) return 0;

      return delayMs;
    }

    static string CutNamePostfix(string name)
    {
      // Matches "_(" plus exactly eight word characters plus ")", and cuts the name at the first
      // match, so "Jingle_(A1B2C3D4)_v2" becomes "Jingle".
      Regex postfixRegex = new Regex(@"_\((\w{8})\)");
      var matches = postfixRegex.Matches(name);
      if (matches.Count == 0) return name;

      return name.Substring(0, matches[0].Index);
    }


    public bool IsSameAs(PlayerElement elem)
    {
      // With a null argument, Id == null is false and the && stops before elem.BlockFileName is
      // read.
      return Id == elem?.Id && BlockFileName == elem.BlockFileName;
    }


    public JObject ToJObject()
    {
      return new JObject
      {
        ["Name"] = Name,
        ["Artist"] = NonTitle ? string.Empty : Artist,
        ["Title"] = NonTitle ? string.Empty : Title,
        ["Duration"] = Duration,
        ["MsStartOffset"] = MsStartOffset,
        ["Type"] = Type,
        ["Category"] = Category ?? string.Empty
      };
    }
  }
}
