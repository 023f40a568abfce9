# Starts what the program and its tests need when it is not running, on this machine
# (sourced by test.sh and run.sh): a display, MariaDB with the program's databases and
# its seed user, Firebird, and the stand-ins in stubs/.
mkdir -p /tmp/fincasbox
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    xdpyinfo -display :99 >/dev/null 2>&1 || { Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 & sleep 2; }
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS comunbox; CREATE DATABASE IF NOT EXISTS admin_fincas;
  CREATE USER IF NOT EXISTS 'YOUR_DB_USER'@'localhost' IDENTIFIED BY 'YOUR_DB_PASSWORD';
  CREATE USER IF NOT EXISTS 'YOUR_DB_USER'@'127.0.0.1' IDENTIFIED BY 'YOUR_DB_PASSWORD';
  GRANT ALL ON *.* TO 'YOUR_DB_USER'@'localhost'; GRANT ALL ON *.* TO 'YOUR_DB_USER'@'127.0.0.1';"
mysql comunbox < sql/comunbox.sql
mysql comunbox -e "INSERT IGNORE INTO users (username, pass, user_group_id) VALUES ('admin_demo', '<password>', 11)"
service firebird3.0 status >/dev/null 2>&1 || service firebird3.0 start >/dev/null
# The Access driver under the name the code asks for (CfinH).
odbcinst -q -d -n "Microsoft Access Driver (*.mdb)" >/dev/null 2>&1 || odbcinst -i -d -r >/dev/null <<ODBC
[Microsoft Access Driver (*.mdb)]
Description=MDB Tools ODBC driver
Driver=$(dpkg -L odbc-mdbtools | grep '/libmdbodbc\.so$')
ODBC
# The portal's web service and the signing program (stubs/), at the addresses App.mono.config names.
mkdir -p bin/stubs /tmp/fincasbox/portal /tmp/fincasbox/UkcBox
mcs -nologo -out:bin/stubs/Portal.exe -r:System.Web -r:System.Web.Extensions stubs/Portal/Portal.cs
mcs -nologo -out:bin/stubs/UkcBox.exe stubs/UkcBox/UkcBox.cs
cp bin/stubs/UkcBox.exe /tmp/fincasbox/UkcBox/UkcBox.exe
cp bin/stubs/UkcBox.exe /tmp/fincasbox/portal/install_ukcbox.exe
if ! (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null; then
    nohup mono bin/stubs/Portal.exe 8765 /tmp/fincasbox/portal >/tmp/fincasbox/portal.log 2>&1 &
    sleep 2
fi
# This user's certificate store (Windows always has one).
mkdir -p ~/.config/.mono/certs/MY
