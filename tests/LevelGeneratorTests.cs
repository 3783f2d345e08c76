using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class LevelGeneratorTests
{
    [Fact]
    public void theMazeIsConnectedAndGetOpenAnswersAsTheDrawingShows()
    {
        const int width = 9, height = 6;
        var level = new LevelGeneratorSystem();
        var drawing = new StringWriter();
        var console = Console.Out;
        Console.SetOut(drawing);
        try { level.generate(width, height); }
        finally { Console.SetOut(console); }
        var lines = drawing.ToString().Split('\n');

        var seen = new HashSet<(int, int)> { (0, 0) };
        var queue = new Queue<(int x, int y)>(seen);
        while (queue.Count > 0)
        {
            var (x, y) = queue.Dequeue();
            Assert.Equal(level.getOpen(x, y, Direction.Right), lines[2 * y][2 * x + 1] == ' ');
            Assert.Equal(level.getOpen(x, y, Direction.Down), lines[2 * y + 1][2 * x] == ' ');
            foreach (var (direction, dx, dy) in new[] { (Direction.Up, 0, -1), (Direction.Down, 0, 1), (Direction.Left, -1, 0), (Direction.Right, 1, 0) })
            {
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
