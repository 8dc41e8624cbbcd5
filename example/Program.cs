// Starts the game and reads the player's commands from standard input, one a line.
using System;

Player.Launch();
Console.WriteLine("Game started. " + Player.Commands);
string line;
while ((line = Console.ReadLine()) != null && Player.Do(line)) { }
