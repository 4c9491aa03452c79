/*
 * Holds a named ARGB color with an optional second name. The overloads without alpha make it fully
 * opaque (255), and ToString returns Name. Only MappedName can change after construction.
 */
namespace ZalvaTro.Base {
  public class LocalColor {
    public int A { get; }
    public int R { get; }
    public int G { get; }
    public int B { get; }
    public string Name { get; }
    public string MappedName { get; set; }

    /// <summary>
    /// Components are stored as given; nothing limits them to 0-255.
    /// </summary>
    public LocalColor(string name, int red, int green, int blue) {
      Name = name;
      A = 255;
      R = red;
      G = green;
      B = blue;
    }

    public LocalColor(string name, string mappedName, int red, int green, int blue) {
      Name = name;
      MappedName = mappedName;
      A = 255;
      R = red;
      G = green;
      B = blue;
    }

    public LocalColor(string name, int alpha, int red, int green, int blue) {
      Name = name;
      A = alpha;
      R = red;
      G = green;
      B = blue;
    }

    public LocalColor(string name, string mappedName, int alpha, int red, int green, int blue) {
      Name = name;
      MappedName = mappedName;
      A = alpha;
      R = red;
      G = green;
      B = blue;
    }

    public override string ToString() {
      return Name;
    }
  }
}
