/*
 * Thrown when the address search reports that a proxy is required or has failed.
 */
using System;

namespace MekmError {
    public class MekmErrorProxyRequiredException : Exception {
        public MekmErrorProxyRequiredException() {
        }
    }
}
