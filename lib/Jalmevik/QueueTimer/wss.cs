/*
 * Runs a WebSocket server on port 7291, or on a positive port given to start. Each new connection
 * gets an init message built by the OnConnect subscribers, and client messages are relayed to
 * every connection. Text messages are rebroadcast with the sender's id. A workorder_new event is
 * rebroadcast as workorder_notify with the same data. All broadcasts go through one ordered queue
 * in send.
 */
using g;
using Jalmevik.QueueTimer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalmevik.QueueTimer {
    class ConnectionInfo {
        public int UserID { get; set; }
        public string UserName { get; set; }
    }

    class wss : ForestWebSocketServer<ConnectionInfo> {
        public event Action<List<xdic>> OnConnect;
        private List<xdic> __sent_list = new List<xdic>();
        private int __port = 7291;
        private volatile bool __running = false;

        public wss() {
            Connected += (cnn) => {
                List<xdic> list = new List<xdic>();
                // Subscribers append their entries to list. The init message goes only to the new
                // connection, bypassing the shared queue.
                OnConnect(list);
                xdic m = new xdic { { "type", "init" }, { "data", list } };
                cnn.Client.Send(xjson.stringify(m));
            };

            MessageReceived += (cnn, msg) => {
                string type = msg.str("type");
                if (type == "text") {
                    send(new xdic {
                        {"type", "text"},
                        {"text", msg.str("text")},
                        {"from", cnn.ID}
                    });
                } else if (type == "event") {
                    string @event = msg.str("event");

                    switch (@event) {
                        case "workorder_new":
                            send(new xdic {
                                {"type", "event"},
                                {"event", "workorder_notify"},
                                {"data", msg["data"]}
                            }); break;
                        default: break;
                    }
                }
            };
        }

        /// <summary>
        /// Messages are queued and sent in order to all connections. A call made while another send
        /// is already draining only enqueues, and the running drain delivers it. The running flag
        /// is read and set under the list's lock, so only one call drains at a time.
        /// </summary>
        public void send(xdic dic) {
            lock (__sent_list) {
                __sent_list.Add(dic);
                if (__running) return;
                __running = true;
            }

            while (true) {
                xdic d;
                lock (__sent_list) {
                    if (__sent_list.Count == 0) { __running = false; break; }
                    d = __sent_list[0];
                }
                // A message leaves the queue only after every connection has been tried. A failure
                // on one connection is logged, and the others still receive the message.
                foreach (var cnn in Connections) {
                    try {
                        g.LOG.i($"SEND {cnn.ID} {d["text"]}");
                        cnn.Client.Send(xjson.stringify(d));
                    } catch (Exception e) {
                        Exception ex = e.GetBaseException();
                        g.LOG.e($"SEND ERROR {ex.GetBaseException().GetType()} {ex.Message}");
                    }
                }
                lock (__sent_list) { __sent_list.RemoveAt(0); }
            }
        }

        public void start(int port = 0) {
            // Zero or a negative port keeps the current port.
            if (port > 0) {
                __port = port;
            }

            Start(__port);
        }
    }
}
