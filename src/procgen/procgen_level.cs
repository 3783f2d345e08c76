/*
 * Generates a grid maze, then loosens it. generate carves passages with a depth-first random walk
 * from cell (0, 0) using a fixed seed, prints the result, then opens 30 percent more inner walls
 * at random. Each cell stores only its right and bottom walls, so Up and Left are mapped onto the
 * neighbour above or to the left.
 */
using System;

public class LevelGeneratorSystem {
   UnManagedArray2D<Cell> map;

   public int width { get { return this.map.width; } }
   public int height { get { return this.map.height; } }

   public unsafe void generate(int width, int height) {
      this.map = new UnManagedArray2D<Cell>(width, height);
      this.map.zeroMemory();

      System.Random rng = new System.Random(12345);

      Action<int, int> run = null;
      run = (x, y) => {
         // Marking before trying neighbours keeps the walk from re-entering a cell; the shuffle
         // randomises which passage is carved first.
         this.map.get(x, y)->visited = true;
         Direction[] directions = new Direction[] { Direction.Up, Direction.Down, Direction.Left, Direction.Right };
         SUtil.shuffle(directions, rng);

         foreach (var direction in directions) {
            int nx = x;
            int ny = y;
            switch (direction) {
               case Direction.Up:
                  ny--;
                  break;
               case Direction.Down:
                  ny++;
                  break;
               case Direction.Right:
                  nx++;
                  break;
               case Direction.Left:
                  nx--;
                  break;
            }

            // Only unvisited in-grid neighbours are opened, so passages form a tree over all cells
            // and setOpen's bounds checks never fail here.
            if (this.map.isPointValid(nx, ny) && !this.map.get(nx, ny)->visited) {
               this.setOpen(x, y, direction, true);
               run(nx, ny);
            }
         }
      };
      // the walk recurses as deep as the map has cells: its thread's stack holds them
      var walk = new System.Threading.Thread(() => run(0, 0), Math.Max(1 << 20, width * height * 256));
      walk.Start();
      walk.Join();
      this.draw();

      // count walls
      int count = 0;
      // The last row and column are left out, matching the range of the random picks below.
      for (var y = 0; y < this.map.height-1; y++) {
         for (var x = 0; x < this.map.width-1; x++) {
            Cell* c = this.map.get(x, y);
            if (!c->openBottom) count++;
            if (!c->openRight) count++;
         }
      }

      // For example, 200 closed walls give 60 extra openings; 7 walls give 2, as the cast
      // truncates.
      int extraOpen = (int)(count * 0.30f);

      // add random open walls
      for (int i = 0; i < extraOpen; ) {
         // rng.Next(n) returns 0 to n-1, so outer right and bottom walls are never picked.
         int x = rng.Next(this.map.width - 1);
         int y = rng.Next(this.map.height - 1);
         bool right = rng.Next(2) == 0;

         Cell* c = this.map.get(x, y); 
         if (right) {
            // An already-open wall doesn't advance i, so extraOpen distinct walls get opened,
            // fewer than the counted closed walls.
            if (c->openRight) continue;
            c->openRight = true;
         } else {
            if (c->openBottom) continue;
            c->openBottom = true;
         }
         i++;
      }
   }

   /// <summary>
   /// Up and Left write the neighbour's flag and throw when that neighbour is off the grid.
   /// </summary>
   private unsafe void setOpen(int x, int y, Direction direction, bool value) {
      switch (direction) {
         case Direction.Up:
            if (!this.map.isPointValid(x, y - 1))  {
               throw new Exception();
            }
            this.map.get(x, y - 1)->openBottom = value;
            break;
         case Direction.Right:
            this.map.get(x, y)->openRight = value;
            break;
         case Direction.Down:
            this.map.get(x, y)->openBottom = value;
            break;
         case Direction.Left:
            if (!this.map.isPointValid(x-1, y)) {
               throw new Exception();
            }
            this.map.get(x-1, y)->openRight = value;
            break;
      }
   }

   /// <summary>
   /// Two console lines per row: a space then each right wall, then each bottom wall followed by a
   /// '#' corner.
   /// </summary>
   public unsafe void draw() {
      for (int y = 0; y < this.map.height; y++) {
         for (int x = 0; x < this.map.width; x++) {
            System.Console.Write(' ');
            System.Console.Write(this.map.get(x, y)->openRight ? ' ' : '#');
         }
         System.Console.WriteLine();
         for (int x = 0; x < this.map.width; x++) {
            System.Console.Write(this.map.get(x, y)->openBottom ? ' ' : '#');
            System.Console.Write('#');
         }
         System.Console.WriteLine();
      }
      System.Console.WriteLine();
   }

   /// <summary>
   /// Off-grid neighbours above or left read as closed; Right and Down read the cell's own flag,
   /// never set here for the last column or row.
   /// </summary>
   public unsafe bool getOpen(int x, int y, Direction direction) {
      switch (direction) {
         case Direction.Right:
            return this.map.get(x, y)->openRight;
         case Direction.Down:
            return this.map.get(x, y)->openBottom;
         case Direction.Left:
            if (!this.map.isPointValid(x-1, y)) {
               return false;
            }
            return this.map.get(x-1, y)->openRight;
         case Direction.Up:
            if (!this.map.isPointValid(x, y - 1))  {
               return false;
            }
            return this.map.get(x, y - 1)->openBottom;
         default:
            throw new Exception();
      }
   }
}
