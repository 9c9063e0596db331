using System;
#if UNITY_IOS
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SolteLor.MiniJSON;
using UnityEngine;

namespace SolteLor {
    internal class MCSDateIOSImpl : MCSDateImpl {
        public MCSDateIOSImpl(string dateJson) {
            var date = Json.Deserialize(dateJson) as Dictionary<String, object>;
            _day = (long) date["day"];
            _month = (long) date["month"];
            _year = (long) date["year"];
        }

        // The JSON carries all three parts, so a part the date lacks is 0 there.
        public override bool IsComplete {
            get{
                return _day != 0 && _month != 0 && _year != 0;
            }
        }

        private long _day;
        public override int Day {
            get{
                return (int) _day;
            }
        }

        private long _month;
        public override int Month {
            get{
                return (int) _month;
            }
        }

        private long _year;
        public override int Year {
            get{
                return (int) _year;
            }
        }
    }
}
#endif
