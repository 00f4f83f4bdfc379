VAR location = 1
TIME 23:50
Nour = Hello?
Nour = FAKE 1500
WAIT 2m BUSY
Nour = Back.
* [Yes] Yes.
* [No] No.
- Majd = Good night
TIME 00:10
~ location = 2
Nour = Arrived.
-> END
