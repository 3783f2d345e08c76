/*
 * Checks that a generated maze of each listed size is fully connected. A breadth-first search
 * starts at cell (0, 0) and follows only the sides that getOpen reports as open. It must never
 * step outside the grid and must reach all width × height cells.
 */
using System.Collections.Generic;
using Xunit;

public class LevelGeneratorTests
{
    [Theory]
    [InlineData(1, 1)]
    [InlineData(9, 6)]
    [InlineData(13, 8)]
    [InlineData(20, 20)]
    [InlineData(500, 500)]
    public void everyCellOfTheMazeIsReachedFromTheFirst(int width, int height)
    {
        var level = new LevelGeneratorSystem();
        level.generate(width, height);

        var seen = new HashSet<(int, int)> { (0, 0) };
        var queue = new Queue<(int x, int y)>(seen);
        while (queue.Count > 0)
        {
            var (x, y) = queue.Dequeue();
            foreach (var (direction, dx, dy) in new[] { (Direction.Up, 0, -1), (Direction.Down, 0, 1), (Direction.Left, -1, 0), (Direction.Right, 1, 0) })
            {
                // seen.Add returns false for a cell that was already visited, so each cell is
                // queued only once. For example, on the 9×6 maze the search ends with 54 cells in
                // seen.
                if (level.getOpen(x, y, direction) && seen.Add((x + dx, y + dy)))
                {
                    Assert.InRange(x + dx, 0, width - 1);
                    Assert.InRange(y + dy, 0, height - 1);
                    queue.Enqueue((x + dx, y + dy));
                }
            }
        }
        Assert.Equal(width * height, seen.Count);
    }
}
