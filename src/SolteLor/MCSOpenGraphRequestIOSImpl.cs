using System;
#if UNITY_IOS
using System.Collections.Generic;
using SolteLor.MiniJSON;

namespace SolteLor {
    
    internal class MCSOpenGraphRequestIOSImpl : MCSOpenGraphRequestImpl {

        private Dictionary<String, String> _params = new Dictionary<String, String>();

        private String _action = String.Empty;

        private String _namespace = String.Empty;

        private String _requestId = String.Empty;

        public MCSOpenGraphRequestIOSImpl() {}

        public override Dictionary<string, string> GetParams() {
            return _params;
        }

        public override string GetRequestId() {
            return _requestId;
        }
        
        public override void PutParam(string key, string value) {
            _params.Add(key, value);
        }

        public override void Sync(MCSOpenGraphRequest request) {
            request.Action = _action;
            request.Namespace = _namespace;
        }

        public static String ToJson(MCSOpenGraphRequest request) {
            var json = new Dictionary<string, object>();
            json["action"] = request.Action;
            json["namespace"] = request.Namespace;
            json["params"] = request.GetParams();
            return Json.Serialize(json);
        }
    }
}
#endif
