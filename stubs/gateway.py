# Stand-in for the bank's electronic-toll gateway, used for runs and tests of the plaza service.
# It answers from what it is sent: it keeps the pay transactions it receives and builds the
# check-transaction, time, tag-detail and participant replies from them and from the files here.
# Start: python3 stubs/gateway.py  (env GATEWAY_PORT, default 18080; GATEWAY_DIR, default
# /var/tmp/plaza/gateway). Every request is appended to GATEWAY_DIR/received.jsonl.
import csv
import json
import os
import threading
import xml.etree.ElementTree as ET
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NS = "http://npci.org/etc/schema/"
ET.register_namespace("etc", NS)
HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(os.environ.get("GATEWAY_PORT", "18080"))
STATE = os.environ.get("GATEWAY_DIR", "/var/tmp/plaza/gateway")
RECEIVED = os.path.join(STATE, "received.jsonl")
KEPT = os.path.join(STATE, "transactions.jsonl")
LOCK = threading.Lock()
TXNS = {}  # transaction id -> kept transaction

PAY = ("ReqPay", "ReqCashPay", "ReqPayM")
ACKED = ("ReqHeartBeat", "ReqGetException", "ReqQueryExceptionList",
         "ReqExemption", "ReqDiscount", "ReqViolation")


def now():
    return datetime.now().strftime("%Y-%m-%dT%H:%M:%S")


def append(path, record):
    with LOCK, open(path, "a", encoding="utf-8") as f:
        f.write(json.dumps(record) + "\n")
        f.flush()


def read_csv(name):
    with open(os.path.join(HERE, name), newline="", encoding="utf-8") as f:
        return list(csv.DictReader(f))


def attr(elem, path, name):
    found = elem.find(path)
    return found.get(name, "") if found is not None else ""


def start_reply(name, req):
    """Reply root etc:<name> with a Head echoing the request's message id."""
    root = ET.Element("{%s}%s" % (NS, name))
    ET.SubElement(root, "Head", {"ver": "1.0", "ts": now(), "orgId": "GATE",
                                 "msgId": attr(req, "Head", "msgId")})
    return root


def reply_txn(root, req):
    """Txn of the reply: the request's Txn attributes with a new ts."""
    t = req.find("Txn")
    return ET.SubElement(root, "Txn", {**(t.attrib if t is not None else {}), "ts": now()})


def detail(req, name):
    return next((d.get("value", "") for d in req.iterfind("Vehicle/VehicleDetails/Detail")
                 if d.get("name") == name), "")


def keep_pay(name, req):
    txn = {"id": attr(req, "Txn", "id"), "plaza": attr(req, "Plaza", "id"),
           "lane": attr(req, "Plaza/Lane", "id"), "time": attr(req, "Txn", "ts"),
           "fare": attr(req, "Payment/Amount", "value"), "class": detail(req, "AVC"),
           "vehicle": detail(req, "REGNUMBER"), "tag": attr(req, "Vehicle", "tagId"), "kind": name,
           "received": now()}
    append(KEPT, txn)
    with LOCK:
        TXNS[txn["id"]] = txn


def ack(name, req):
    root = start_reply("RespPay" if name in PAY else "Resp" + name[3:], req)
    txn = reply_txn(root, req)
    ET.SubElement(txn, "Resp", {"ts": now(), "result": "SUCCESS", "respCode": "000"})
    return root


def chk_txn(req):
    root = start_reply("RespChkTxn", req)
    txn = reply_txn(root, req)
    asked = req.find("Txn/TxnStatusReqList")
    asked = asked if asked is not None else ET.Element("TxnStatusReqList")
    txn.append(asked)
    resp = ET.SubElement(txn, "Resp", {"ts": now(), "result": "SUCCESS", "respCode": "000"})
    lst = ET.SubElement(resp, "TxnStatusReqList")
    found = 0
    for s in asked.iterfind("Status"):
        with LOCK:
            kept = TXNS.get(s.get("txnId", ""))
        st = ET.SubElement(lst, "Status", {k: s.get(k, "") for k in
                                           ("txnId", "txnDate", "plazaId", "laneId")})
        if kept is None:
            st.attrib.update(result="FAILURE", errCode="305", settleDate="")
            continue
        found += 1
        st.attrib.update(result="SUCCESS", errCode="000",
                         settleDate=datetime.now().strftime("%Y-%m-%d"))
        ET.SubElement(st, "TxnList", {
            "txnStatus": "SUCCESS", "txnReaderTime": kept["time"],
            "txnReceivedTime": kept["received"], "txnType": "DEBIT",
            "TollFare": kept["fare"], "VehicleClass": kept["class"],
            "RegNumber": kept["vehicle"], "errCode": "000"})
    resp.set("totReqCnt", str(len(asked.findall("Status"))))
    resp.set("sucessReqCnt", str(found))
    return root


def sync_time(req):
    root = start_reply("RespSyncTime", req)
    resp = ET.SubElement(root, "Resp", {"ts": now(), "result": "SUCCESS", "respCode": "000"})
    ET.SubElement(resp, "Time", {"serverTime": now()})
    return root


def tag_details(req):
    tag = attr(req, "Txn/Vehicle", "tagId").strip().upper()
    reg = attr(req, "Txn/Vehicle", "vehicleRegNo").strip().upper()
    match = next((row for row in read_csv("tags.csv")
                  if (tag and row["TAGID"].upper() == tag)
                  or (reg and row["REGNUMBER"].upper() == reg)), None)
    root = start_reply("RespDetails", req)
    txn = reply_txn(root, req)
    resp = ET.SubElement(txn, "Resp", {
        "ts": now(), "msgNum": "1", "respCode": "000", "result": "SUCCESS",
        "totReqCnt": "1", "successReqCnt": "1" if match else "0"})
    vehicle = ET.SubElement(resp, "Vehicle", {"errCode": "000" if match else "001"})
    if match:
        details = ET.SubElement(vehicle, "VehicleDetails")
        for key, value in match.items():
            ET.SubElement(details, "Detail", {"name": key, "value": value})
    return root


def list_participant(req):
    rows = read_csv("participants.csv")
    root = start_reply("RespListParticipant", req)
    txn = reply_txn(root, req)
    resp = ET.SubElement(txn, "Resp", {"ts": now(), "result": "SUCCESS", "respCode": "000",
                                       "totReqCnt": str(len(rows))})
    plist = ET.SubElement(resp, "ParticipantList")
    for row in rows:
        ET.SubElement(plist, "Participant", {**row, "errCode": "000"})
    return root


def answer(body):
    """(status, message name or None, reply root or None) for a request body."""
    try:
        req = ET.fromstring(body)
    except ET.ParseError:
        return 400, None, None
    name = req.tag.split("}")[-1]
    if name in PAY:
        keep_pay(name, req)
        return 202, name, ack(name, req)
    if name in ACKED:
        return 202, name, ack(name, req)
    build = {"ReqChkTxn": chk_txn, "ReqSyncTime": sync_time, "ReqTagDetails": tag_details,
             "ReqListParticipant": list_participant}.get(name)
    if build is None:
        return 400, name, None
    return 200, name, build(req)


class Handler(BaseHTTPRequestHandler):
    def send(self, status, data, ctype):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/health":
            self.send(200, b"ok", "text/plain")
        else:
            self.send(404, b"not found", "text/plain")

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        status, name, root = answer(body)
        append(RECEIVED, {"time": now(), "path": self.path, "message": name,
                          "client_id": self.headers.get("X-IBM-Client-Id"),
                          "client_secret": self.headers.get("X-IBM-Client-Secret"),
                          "status": status, "body": body.decode("utf-8", "replace")})
        if root is None:
            self.send(status, b"unknown message" if name else b"body is not XML", "text/plain")
        else:
            data = b'<?xml version="1.0" encoding="UTF-8"?>' + ET.tostring(root, encoding="utf-8")
            self.send(status, data, "application/xml; charset=utf-8")


def main():
    os.makedirs(STATE, exist_ok=True)
    if os.path.exists(KEPT):
        with open(KEPT, encoding="utf-8") as f:
            for line in f:
                if line.strip():
                    txn = json.loads(line)
                    TXNS[txn["id"]] = txn
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()


if __name__ == "__main__":
    main()
