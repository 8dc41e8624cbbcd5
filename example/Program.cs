// Starts the game and reads the player's commands from standard input, one a line.
using System;

Player.Launch();
Console.WriteLine("Game started. Commands: swipe left|right|up|down, press METHOD, drag DX, key escape, wait SECONDS, offline, online, show, quit");
string line;
while ((line = Console.ReadLine()) != null && Player.Do(line)) { }
