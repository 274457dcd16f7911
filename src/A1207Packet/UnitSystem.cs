/*
 * Maps the device's unit system codes to named objects. Each constructor registers its instance in
 * a static dictionary, so IMPERIAL (0) and METRIC (1) are the only entries, and GetFrom turns a
 * code back into one of them.
 */
namespace A1207Packet;

using System;
using System.Collections.Generic;
using System.Linq;

// ** Коды систем единиц измерения, поддерживаемых ультразвуковым устройством
public sealed class UnitSystem
{
  /// <summary>
  /// This field must stay above the static instances, because static initializers run in textual
  /// order and constructors would otherwise find _Dict null.
  /// </summary>
  static Dictionary<short, UnitSystem> _Dict = new Dictionary<short, UnitSystem>();

  public static readonly UnitSystem IMPERIAL = new UnitSystem(0, "imperial", "imperial system");
  public static readonly UnitSystem METRIC = new UnitSystem(1, "metric", "metric system");

  public short Value { get; private set; }
  public string Name { get; private set; }
  public string Description { get; private set; }

  UnitSystem(short unitSystemCode, string name, string description = "")
  {
    this.Value = unitSystemCode;
    this.Name = name;
    this.Description = description;

    // Регистрируем данный объект в отдельном словаре
    if (_Dict.ContainsKey(this.Value))
    {
      // A duplicate code throws during type initialization, so the class cannot be used at all.
      throw new Exception(
          "UnitSystem: key already exists"
      );
    }

    _Dict.Add(this.Value, this);
  }

  // ** Возвращает объект UnitSystem по указанному его коду 
  public static UnitSystem GetFrom(short unitSystemCode)
  {
    UnitSystem unitSystemObj = null;

    // Ищем объект в словаре
    if (_Dict.TryGetValue(unitSystemCode, out unitSystemObj))
    {
      return unitSystemObj;
    }
    else
    {
      // An unknown code throws rather than returning null.
      throw new Exception(
          string.Format(
            "{0}: unknown unit system for {1}",
            nameof(UnitSystem), unitSystemCode
          )
      );
    }
  }

  public static List<UnitSystem> GetValues()
  {
    // Dictionary does not guarantee the order of its values.
    return _Dict.Values.ToList();
  }

  public override string ToString()
  {
    return string.Format(
        "{{unitSystem={0} name={1} description={2}}}",
        Value, Name, Description
    );
  }
}
