namespace Ozeki;
