// The start: hosts a game and plays it from typed lines, one second a line, with a screen line after each.
using System;
using UnityEngine;

Scene scene = new Scene();
string line;
while (!Host.quit && (line = Console.ReadLine()) != null)
{
    scene.Play(line);
    if (!Host.quit)
    {
        Console.WriteLine(scene.Screen());
    }
}
