// The browser sensor controls name the connection state by its short name.
global using OzCS = Ozeki.OzConnectionState;
