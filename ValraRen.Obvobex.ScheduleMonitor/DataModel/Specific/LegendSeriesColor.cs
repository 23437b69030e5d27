/*
 * A Legend maps series names to color rules, keeps a running minimum and maximum of per-item
 * totals, and formats values for display. It can be written to XML and rebuilt from it. A color
 * rule is either a solid color or a gradient interpolated between ascending stops. Each rule
 * writes its own element under a Serie node and is rebuilt by the constructor that matches that
 * element's name. The XML constructors throw XmlException on any unexpected element. AddNewSeries
 * takes a lock on Series, and when no color is given it picks one from the current series count.
 */
using System;
using System.Drawing;
using System.Xml;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
  public class Legend : IXml
  {
    public string Name;
    public System.Collections.Generic.IDictionary<string, LegendSeriesColor> Series;
    public Boolean IncludeDecimals;
    public string Unit;
    public Double MinValue;
    public Double MaxValue;

    public Legend(string Name, Boolean IncludeDecimals, string Unit, double MinValue = 0, double MaxValue = 0)
    {
      this.Name = Name;
      this.IncludeDecimals = IncludeDecimals;
      this.Unit = Unit;
      this.MinValue = MinValue;
      this.MaxValue = MaxValue;

      // MinValue and MaxValue default to 0, so the range UpdateMinMax builds always includes 0
      // unless other bounds are passed here.
      Series = new QuickSortedList<string, LegendSeriesColor>();
    }

    public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
    {
      var result = Doc.CreateNode(XmlNodeType.Element, "Legend", null);
      ParentNode.AppendChild(result);

      result.Attributes.Append(Doc.CreateAttribute("Name")).Value = Name;
      result.Attributes.Append(Doc.CreateAttribute("IncludeDecimals")).Value = IncludeDecimals.ToString();
      result.Attributes.Append(Doc.CreateAttribute("Unit")).Value = Unit;
      result.Attributes.Append(Doc.CreateAttribute("MinValue")).Value = MinValue.ToString();
      result.Attributes.Append(Doc.CreateAttribute("MaxValue")).Value = MaxValue.ToString();


      foreach (var kvp in Series)
      {
        var serieNode = Doc.CreateNode(XmlNodeType.Element, "Serie", null);
        result.AppendChild(serieNode);

        serieNode.Attributes.Append(Doc.CreateAttribute("Name")).Value = kvp.Key;

        // A null color writes the Serie element with its name but no child element.
        if (kvp.Value != null)
        {
          kvp.Value.SaveToXml(Doc, serieNode);
        }
      }

      return result;
    }

    public Legend(XmlNode Node)
    {
      if (Node.Name != "Legend")
      {
        throw new XmlException(string.Format("Expected Legend, read {0}", Node.Name));
      }

      // Every attribute is required. A missing one returns null from the indexer and fails on
      // .Value.
      Name = Node.Attributes["Name"].Value;
      IncludeDecimals = Boolean.Parse(Node.Attributes["IncludeDecimals"].Value);
      Unit = Node.Attributes["Unit"].Value;
      MinValue = Double.Parse(Node.Attributes["MinValue"].Value);
      MaxValue = Double.Parse(Node.Attributes["MaxValue"].Value);



      Series = new QuickSortedList<string, LegendSeriesColor>();

      // Every child node must be a Serie, and every child of a Serie must be one of the two color
      // elements. Anything else, comment nodes included, throws.
      foreach (XmlNode serieNode in Node.ChildNodes)
      {
        if (serieNode.Name == "Serie")
        {
          string name = serieNode.Attributes["Name"].Value;

          // Each color child adds one entry under the Serie's name, so a Serie without children
          // adds nothing.
          foreach (XmlNode colorNode in serieNode.ChildNodes)
          {
            LegendSeriesColor color = null;

            if (colorNode.Name == "LegendSeriesSolidColor")
            {
              color = new LegendSeriesSolidColor(colorNode);
            }
            else if (colorNode.Name == "LegendSeriesGradientColor")
            {
              color = new LegendSeriesGradientColor(colorNode);
            }
            else
            {
              throw new XmlException(string.Format("Did not expect {0} under Serie", colorNode.Name));
            }

            Series.Add(name, color);
          }
        }
        else
        {
          throw new XmlException(string.Format("Did not expect {0} under Legend", serieNode.Name));
        }
      }
    }


    /// <summary>
    /// Transparent works as a marker that tells the Color overload to choose a palette color.
    /// </summary>
    public void AddNewSeries(string Name)
    {
      AddNewSeries(Name, Color.Transparent);
    }

    /// <summary>
    /// Unlike the Color overload, this one does not check for an existing name before adding.
    /// </summary>
    public void AddNewSeries(string Name, LegendSeriesColor Color)
    {
      lock (Series)
      {
        Series.Add(Name, Color);
      }
    }

    /// <summary>
    /// An existing name returns silently and keeps its old color. With Transparent, the color comes
    /// from the current count: the third series added gets palette index 2.
    /// </summary>
    public void AddNewSeries(string Name, Color Color)
    {
      lock (Series)
      {
        if (Series.ContainsKey(Name))
        {
          return;
        }

        if (Color == Color.Transparent)
        {
          Color = LegendSeriesSolidColor.GetNextColor(Series.Count);
        }

        Series.Add(Name, new LegendSeriesSolidColor(Color));
      }
    }

    /// <summary>
    /// Adds up all values of the item into one stacked total and widens the range with it. With the
    /// default bounds of 0, totals of 5 and 12 give MinValue 0 and MaxValue 12. A null item or null
    /// values leave the range unchanged. This method takes no lock.
    /// </summary>
    public void UpdateMinMax(StackedAreaItem Item)
    {
      if (Item != null && Item.Values != null)
      {
        Double somme = 0;

        foreach (var value in Item.Values.Values)
        {
          somme = somme + value;
        }

        if (MinValue > somme)
        {
          MinValue = somme;
        }
        if (MaxValue < somme)
        {
          MaxValue = somme;
        }
      }
    }

    /// <summary>
    /// The pattern is picked by magnitude so it has no more groups than the integer part needs. For
    /// example, with decimals 1234567.891 falls below 1e9, uses "# ### ##0.00" and gives "1 234
    /// 567.89" with the culture's decimal separator. Values below 1000, negatives included, use the
    /// plain pattern.
    /// </summary>
    public string FormatDouble(Double Value)
    {
      string decimals = IncludeDecimals ? "0.00" : "0";

      if (Value < 1000)
      {
        return Value.ToString(decimals);
      }
      else if (Value < 1000000)
      {
        return Value.ToString("# ##" + decimals);
      }
      else if (Value < 1000000000)
      {
        return Value.ToString("# ### ##" + decimals);
      }
      else if (Value < 1000000000000)
      {
        return Value.ToString("# ### ### ##" + decimals);
      }
      else
      {
        return Value.ToString("# ### ### ### ##" + decimals);
      }
    }
  }

  /// <summary>
  /// Base for color rules. GetColor maps a data value to a color, and each subclass writes its own
  /// XML element.
  /// </summary>
  public abstract class LegendSeriesColor : IXml
  {
    public abstract Color GetColor(Double PointValue);

    public abstract XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode);
  }


  public class LegendSeriesSolidColor : LegendSeriesColor
  {
    public Color SolidColor;

    public LegendSeriesSolidColor(Color SolidColor)
      : base()
    {
      this.SolidColor = SolidColor;
    }

    public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
    {
      var result = Doc.CreateNode(XmlNodeType.Element, "LegendSeriesSolidColor", null);
      ParentNode.AppendChild(result);
      result.Attributes.Append(Doc.CreateAttribute("SolidColor")).Value = ColorTranslator.ToHtml(SolidColor);

      return result;
    }

    public LegendSeriesSolidColor(XmlNode Node)
    {
      if (Node.Name != "LegendSeriesSolidColor")
      {
        throw new XmlException(string.Format("Expected LegendSeriesSolidColor, read {0}", Node.Name));
      }

      SolidColor = ColorTranslator.FromHtml(Node.Attributes["SolidColor"].Value);
    }

    public override Color GetColor(double PointValue)
    {
      // A solid rule ignores the value.
      return SolidColor;
    }

    /// <summary>
    /// A negative index is mirrored to positive. Indices 0 to 19 return the palette entry at alpha
    /// 192. Higher indices use the formula, where modulo 192 keeps each channel between 0 and 191.
    /// For example, index 20 gives r 800 % 192 = 32, g 1550 % 192 = 14 and b 3012 % 192 = 132.
    /// </summary>
    public static Color GetNextColor(int Cpt)
    {
      if (Cpt < 0)
      {
        Cpt = -Cpt;
      }

      if (Cpt < __PredefinedColors.Length)
      {
        return Color.FromArgb(192,
          (Color)new ColorConverter().ConvertFromString(__PredefinedColors[Cpt]));
      }
      else
      {
        int r = Cpt * 40;
        int g = 150 + Cpt * 70;
        int b = 12 + Cpt * 150;
        return Color.FromArgb(192, r % 192, g % 192, b % 192);
      }
    }

    /// <summary>
    /// Twenty hex entries, parsed with ColorConverter on every call to GetNextColor.
    /// </summary>
    private static string[] __PredefinedColors = new string[] { 
      "#FF0700","#FFD600","#3C13AF","#00C90D",
      "#FF6763","#FFE663","#7559C3","#53D65C",
      "#FF3E39","#FFDF39","#5838B4","#2ECC38",
      "#C50500","#C5A500","#2E0E87","#009B0A",
      "#9B0400","#9B8200","#22096A","#007A08"
    };
  }

  public class LegendSeriesGradientColor : LegendSeriesColor
  {
    public Tuple<double, Color>[] GradientValues;
    private double _MinValue;
    private double _MaxValue;

    /// <summary>
    /// Stops must strictly increase; an equal or smaller value throws with the position and both
    /// values. Because of that order, _MinValue and _MaxValue end up equal to the first and last
    /// stop values.
    /// </summary>
    public LegendSeriesGradientColor(params Tuple<double, Color>[] GradientValues)
      : base()
    {
      this.GradientValues = GradientValues;

      double previousGradientValue = Double.MinValue;
      _MinValue = Double.MaxValue;
      _MaxValue = Double.MinValue;
      for (int i = 0; i < GradientValues.Length; ++i)
      {
        if (GradientValues[i].Item1 <= previousGradientValue)
        {
          throw new Exception(string.Format("Gradient values must be ordered ascending (at position {0}, {1} => {2})", i, previousGradientValue, GradientValues[i].Item1));
        }

        previousGradientValue = GradientValues[i].Item1;
        _MinValue = Math.Min(_MinValue, previousGradientValue);
        _MaxValue = Math.Max(_MaxValue, previousGradientValue);
      }
    }

    public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
    {
      var result = Doc.CreateNode(XmlNodeType.Element, "LegendSeriesGradientColor", null);
      ParentNode.AppendChild(result);

      // The bounds are saved explicitly. The XML constructor reads them back instead of
      // recomputing them, and it does not check that the stops are in order.
      result.Attributes.Append(Doc.CreateAttribute("MinValue")).Value = _MinValue.ToString();
      result.Attributes.Append(Doc.CreateAttribute("MaxValue")).Value = _MaxValue.ToString();

      foreach (var gradientNode in GradientValues)
      {
        var gradientSubNode = Doc.CreateNode(XmlNodeType.Element, "GradientNode", null);
        result.AppendChild(gradientSubNode);

        gradientSubNode.Attributes.Append(Doc.CreateAttribute("Value")).Value = gradientNode.Item1.ToString();
        gradientSubNode.Attributes.Append(Doc.CreateAttribute("Color")).Value = ColorTranslator.ToHtml(gradientNode.Item2);
      }

      return result;
    }

    public LegendSeriesGradientColor(XmlNode Node)
    {
      if (Node.Name != "LegendSeriesGradientColor")
      {
        throw new XmlException(string.Format("Expected LegendSeriesGradientColor, read {0}", Node.Name));
      }

      _MinValue = Double.Parse(Node.Attributes["MinValue"].Value);
      _MaxValue = Double.Parse(Node.Attributes["MaxValue"].Value);

      var grads = new System.Collections.Generic.List<Tuple<Double, Color>>();

      foreach (XmlNode gradNode in Node.ChildNodes)
      {
        if (gradNode.Name == "GradientNode")
        {
          grads.Add(new Tuple<double, System.Drawing.Color>(
            Double.Parse(gradNode.Attributes["Value"].Value),
            ColorTranslator.FromHtml(gradNode.Attributes["Color"].Value)));
        }
        else
        {
          throw new XmlException(string.Format("Did not expect {0} under LegendSeriesGradientColor", gradNode.Name));
        }
      }

      GradientValues = grads.ToArray();
    }

    /// <summary>
    /// Values at or beyond the bounds clamp to the first or last stop's color. Otherwise the loop
    /// finds the pair of stops around the value and interpolates between them. For example, with
    /// stops (0, Green) and (100, Red), the value 25 gives a ratio of 0.25, which yields (R 63, G
    /// 96, B 0). The final return covers a value that no pair of stops encloses.
    /// </summary>
    public override Color GetColor(double PointValue)
    {
      if (PointValue <= _MinValue)
      {
        return GradientValues[0].Item2;
      }

      if (PointValue >= _MaxValue)
      {
        return GradientValues[GradientValues.Length - 1].Item2;
      }

      for (int i = 0; i < GradientValues.Length - 1; ++i)
      {
        if (GradientValues[i].Item1 <= PointValue && PointValue < GradientValues[i + 1].Item1)
        {
          return GetGradient(GradientValues[i].Item2, GradientValues[i + 1].Item2, (PointValue - GradientValues[i].Item1) / (GradientValues[i + 1].Item1 - GradientValues[i].Item1));
        }
      }

      return GradientValues[GradientValues.Length - 1].Item2;
    }

    /// <summary>
    /// A ratio outside 0 to 1 returns the nearer end color. Inside that range, each channel
    /// including alpha is blended linearly, truncated by the int cast and clamped to 0 to 255.
    /// </summary>
    private Color GetGradient(Color From, Color To, Double Ratio)
    {
      // from less than 0
      if (Ratio < 0)
      {
        return From;
      }
      else
      {
        // to more than 1
        if (Ratio > 1)
        {
          return To;
        }
        else
        {
          return Color.FromArgb(
            Math.Min(255, Math.Max(0, (int)(From.A * (1 - Ratio) + To.A * (Ratio)))),
            Math.Min(255, Math.Max(0, (int)(From.R * (1 - Ratio) + To.R * (Ratio)))),
            Math.Min(255, Math.Max(0, (int)(From.G * (1 - Ratio) + To.G * (Ratio)))),
            Math.Min(255, Math.Max(0, (int)(From.B * (1 - Ratio) + To.B * (Ratio)))));
        }
      }
    }
  }
}
