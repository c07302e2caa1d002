using System;
using Solvorio.Common;
using Solvorio.Flour;
using Xunit;

namespace Solvorio.Flour.Tests
{
    public class WeighingTests
    {
        public WeighingTests()
        {
            TestDb.Init();
        }

        static CWeighing WeighIn(string xTruck, int xWeigh1)
        {
            CWeighing w = CWeighing.New();
            w.IsMain = false;
            w.TruckNumber = xTruck;
            w.Weigh1 = xWeigh1;
            w.Price1 = 1000;
            w.DateTime1 = DateTime.Now;
            w.Save();
            return w;
        }

        [Fact]
        public void WeighInAndOut()
        {
            CWeighing w = WeighIn("11ب111-11", 12000);
            Assert.True(w.DocNo > 0);
            CWeighing back = CPersistable.Get<CWeighing>(w.ID);
            back.Weigh2 = 38000;
            back.Price2 = 1000;
            back.DateTime2 = DateTime.Now;
            back.Save();
            back = CPersistable.Get<CWeighing>(w.ID);
            Assert.Equal(w.DocNo, back.DocNo);
            Assert.True(back.IsPort);
            Assert.Equal(26000, back.WeighOfLoad);
        }
    }
}
