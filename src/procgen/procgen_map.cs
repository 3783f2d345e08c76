/// <summary>
/// Directions, a grid cell with a visited flag and right and bottom openings, and a width-by-height
/// view over UnManagedArray.
/// </summary>
public enum Direction : byte {
   Up,
   Down,
   Left,
   Right,
}

public struct Cell {
   public bool visited;
   public bool openRight;
   public bool openBottom;
}

public class UnManagedArray2D<T> : UnManagedArray<T> where T : unmanaged {
   public int width { get; private set; }
   public int height { get; private set; }

   public UnManagedArray2D(int width, int height) : base(width * height) {
      this.width = width;
      this.height = height;
   }

   public bool isPointValid(int x, int y) {
      return x >= 0 && y >= 0 && x < this.width && y < this.height;
   }

   /// <summary>
   /// Row-major: in a 10-wide grid, (3, 2) is element 23.
   /// </summary>
   public unsafe T* get(int x, int y) {
      return this.get(y * this.width + x);
   }
}
