/*
 * Saves a record for sixty seconds in the "Cache" database, reads it back, deletes it, then reads
 * again.
 */
using GarsaNex.Util.Redis;

var database = RedisProvider.GetDatabase("Cache");
Console.WriteLine($"Saved for 60 seconds: {await database.SaveObjectAsync("example", new Item("apple", 3), 60)}");
Console.WriteLine($"Read: {await database.GetObjectAsync<Item>("example")}");
Console.WriteLine($"Deleted: {await database.DeleteObjectAsync("example")}");
// "as object" gives the read result and the string a common type, so ?? can print "nothing" when
// the read yields null.
Console.WriteLine($"Read after delete: {await database.GetObjectAsync<Item>("example") as object ?? "nothing"}");

record Item(string Name, int Count);
