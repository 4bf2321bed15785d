/*
 * Holds one allowed value and its description, as listed by attribute templates.
 */
namespace LantaRo
{
  public class PredefinedValue
  {
    public string Value { get; set; }
    public string Description { get; set; }
  }
}
