using Fenlaza.IEngine;
using Xunit;

namespace Security.Tests;

public class FenlazaIEngineTests
{
    [Fact]
    public void SearchResult_BestIsTopScoringHit_EmptySlotsNotCounted()
    {
        // Id 0 counts as an empty slot here, so the score of 900 is ignored. Best is id 7 at 450,
        // not id 3 at 200.
        var db = new SearchResult(new[] { 3, 0, 7 }, new[] { 200, 900, 450 });
        Assert.Equal(2, db.Count);
        Assert.True(db.Best.Valid);
        Assert.Equal((7, 450), (db.Best.Id, db.Best.Score));
        // in-memory search: index 0 is a real hit, -1 marks an empty slot
        var mem = new SearchResult(new[] { 1, 0, -1 }, new[] { 300, 500, 0 }, -1);
        Assert.Equal(2, mem.Count);
        Assert.Equal(0, mem.Best.Id);
    }

    // Several locks taken for reading are taken in the order they are taken for writing, so the two can't deadlock
    [Fact]
    public void SharedLock_ReadAndWriteTakeLocksInOneOrder()
    {
        var first = new SharedLock();
        var second = new SharedLock();
        var reader = new Thread(() => { using (SharedLock.Read(second, first)) { } });
        var writer = new Thread(() => { using (second.Write()) { } });
        using (first.Write())
        {
            reader.Start();
            Thread.Sleep(200);  // the reader waits for the first lock, holding none
            writer.Start();
            // The writer can take the second lock only because the blocked reader holds nothing. A
            // reader holding the second lock would make this time out.
            Assert.True(writer.Join(2000));
        }
        Assert.True(reader.Join(2000));
    }

    [Fact]
    public void SearchResult_NoHit_BestIsInvalid()
    {
        // With -1 as the empty marker, slots that are all empty leave no hit at all.
        var none = new SearchResult(new[] { -1, -1 }, new[] { 0, 0 }, -1);
        Assert.Equal(0, none.Count);
        Assert.False(none.Best.Valid);
    }

    [Fact]
    public void IEngineException_CarriesCodeAndDetail_WithoutNativeCode()
    {
        var ex = new IEngineException("IDKit64.dll not found", IEngineExceptionCode.MissingDll);
        // MissingDll carries the number 1131, and the message ends with the detail and a full
        // stop.
        Assert.Equal((IEngineExceptionCode.MissingDll, 1131), (ex.Code, ex.Number));
        Assert.Equal("One of the required DLL libraries is missing. IDKit64.dll not found.", ex.Message);
        // a print no longer held by a user refuses use with Disposed before reaching the engine
        var gone = Assert.Throws<IEngineException>(() => new Fingerprint(null!, 0).Quality);
        Assert.Equal(IEngineExceptionCode.Disposed, gone.Code);
    }
}
