/*
 * Event data carrying the UTF-8 decoded body of one received request.
 */
using System;

namespace garviNia
{
  class HttpContext : EventArgs
  {
    public String HttpBody { get; set; }
  }
}
