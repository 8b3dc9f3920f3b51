// The start: the Host stands in for the phone. One command a line: tap NAME, type NAME TEXT,
// pick NAME N, back, show, quit.
using System;

var phone = new Host.Phone();
Console.Write(phone.Do("show"));
for (string line; (line = Console.ReadLine()) != null && line != "quit";) Console.Write(phone.Do(line));
